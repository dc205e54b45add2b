/*
 * Runs a grid captcha in which the player toggles cells and then submits, and it passes only when
 * the selection exactly equals correctCells. Each show starts a fresh all-unselected selection,
 * finds the submit button by name if it is unassigned, attaches one stored listener per cell plus
 * one for submit, repaints the cells and clears the error. The stored delegates let UnwireControls
 * detach exactly those listeners on hide and before any rewire. CanShow requires at least one cell
 * and a correctCells array of the same length.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    /// <summary>
    /// Капча с выбором ячеек в сетке.
    /// Игрок должен выбрать правильную группу ячеек.
    /// </summary>
    public sealed class GridSelectionBrowserCaptcha : BrowserCaptcha
    {
        [SerializeField] private Button[] cells;
        /// <summary>
        /// Parallel to cells: true at index i means cell i must be selected, and false means it
        /// must be left unselected.
        /// </summary>
        [SerializeField] private bool[] correctCells;
        [SerializeField] private Button submitButton;
        [SerializeField] private Color normalColor = Color.white;
        [SerializeField] private Color selectedColor = new Color(0.35f, 0.70f, 1f, 1f);
        [SerializeField] private string wrongSelectionMessage = "Wrong selection";

        /// <summary>
        /// Recreated on every show, so selections from an earlier show never carry over.
        /// </summary>
        private bool[] selectedCells;
        /// <summary>
        /// Kept so RemoveListener gets the same delegate instances that were added.
        /// </summary>
        private UnityEngine.Events.UnityAction[] cellActions;
        private UnityEngine.Events.UnityAction submitAction;

        protected override bool CanShow
        {
            get { return cells != null && cells.Length > 0 &&
                        correctCells != null && correctCells.Length == cells.Length; }
        }

        protected override void OnShown()
        {
            selectedCells = new bool[cells.Length];
            if (submitButton == null)
                submitButton = FindComponent<Button>("CaptchaSubmitButton");
            WireControls();
            RefreshCells();
            ClearError();
        }

        protected override void OnHidden()
        {
            UnwireControls();
        }

        private void ToggleCell(int index)
        {
            // Guards against a toggle arriving before the first show or with an index outside the
            // grid.
            if (selectedCells == null || index < 0 || index >= selectedCells.Length)
                return;

            selectedCells[index] = !selectedCells[index];
            RefreshCell(index);
        }

        private void SubmitSelection()
        {
            // Example: correct [T, F, T] and selected [T, F, F] differ at i = 2, so the error is
            // shown; a missing pick and an extra pick both fail.
            for (int i = 0; i < correctCells.Length; i++)
            {
                if (selectedCells[i] != correctCells[i])
                {
                    ShowError(wrongSelectionMessage);
                    return;
                }
            }

            CompleteCaptcha();
        }

        private void WireControls()
        {
            // Unwiring first keeps repeated shows from stacking a second listener on each button.
            UnwireControls();

            cellActions = new UnityEngine.Events.UnityAction[cells.Length];
            for (int i = 0; i < cells.Length; i++)
            {
                // The loop variable is shared by all iterations, so each lambda captures its own
                // copy; otherwise every cell would toggle the final index.
                int index = i;
                cellActions[i] = () => ToggleCell(index);
                if (cells[i] != null)
                    cells[i].onClick.AddListener(cellActions[i]);
            }

            submitAction = SubmitSelection;
            if (submitButton != null)
                submitButton.onClick.AddListener(submitAction);
        }

        private void UnwireControls()
        {
            if (cells != null && cellActions != null)
            {
                for (int i = 0; i < cells.Length && i < cellActions.Length; i++)
                {
                    if (cells[i] != null && cellActions[i] != null)
                        cells[i].onClick.RemoveListener(cellActions[i]);
                }
            }

            if (submitButton != null && submitAction != null)
                submitButton.onClick.RemoveListener(submitAction);

            cellActions = null;
            submitAction = null;
        }

        private void RefreshCells()
        {
            if (cells == null)
                return;

            for (int i = 0; i < cells.Length; i++)
                RefreshCell(i);
        }

        private void RefreshCell(int index)
        {
            if (cells[index] == null)
                return;

            // The selection shows only through the cell's Image color; a cell without an Image
            // still toggles but looks unchanged.
            var image = cells[index].GetComponent<Image>();
            if (image != null)
                image.color = selectedCells[index] ? selectedColor : normalColor;
        }
    }
}
