/*
 * Runs a grid-selection captcha in which one image is sliced across a grid of cell buttons, the
 * player toggles cells, and the Next button compares the selection with a per-cell answer mask. On
 * show, the stored challenges that pass IsValid are taken in list order. For each one the grid is
 * resized and rebound, the image slices are applied and click handlers are wired. Each correct
 * submission moves to the next challenge, and the last one completes the captcha. If no stored
 * challenge is valid, the draft fields (sprite, texture, rows, columns, correctCells) act as the
 * challenge, and the editor helpers copy them into and out of the stored list.
 */
namespace Game.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Captcha page where the player selects the grid cells of an image that match the task.
    /// </summary>
    public sealed class TrafficLightsBrowserCaptcha : BrowserCaptcha
    {
        /// <summary>
        /// Grid cell buttons must be named with this prefix (case-insensitive), and the digits
        /// right after it set their order in the grid.
        /// </summary>
        private const string CellPrefix = "Cell";
        private const string CellTemplateName = "Template[Cell]";
        /// <summary>
        /// Child of a selected mark that is stretched to fill the mark and, if it carries
        /// TextMeshPro text, auto-sized and centred.
        /// </summary>
        private const string CheckName = "Check";

        /// <summary>
        /// Draft image: the sprite's texture region is sliced, but captchaTexture wins when set and
        /// is then sliced as a whole.
        /// </summary>
        [SerializeField]
        private Sprite captchaSprite;
        [SerializeField]
        private Texture captchaTexture;

        /// <summary>
        /// Selects the stored challenge for the load, replace and remove helpers; OnValidate only
        /// keeps it non-negative, so those helpers still check that it lies inside the list.
        /// </summary>
        [SerializeField]
        private int editChallengeIndex;

        /// <summary>
        /// Draft grid dimensions; OnValidate and ResizeGrid force both to at least 1.
        /// </summary>
        [SerializeField]
        private int rows = 4;
        [SerializeField]
        private int columns = 4;
        /// <summary>
        /// Draft answer mask, stored row-major (index = row * columns + column), whose length
        /// EnsureDraftCorrectCellsSize keeps equal to rows * columns.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool[] correctCells = Array.Empty<bool>();

        /// <summary>
        /// Stored challenges; only entries that are non-null and pass IsValid are played, in list
        /// order.
        /// </summary>
        [SerializeField]
        private List<Challenge> challenges = new List<Challenge>();

        /// <summary>
        /// Grid parent; when unassigned, ResolveImageGrid finds a child named ImageGrid and caches
        /// it here.
        /// </summary>
        [SerializeField]
        private RectTransform imageGrid;
        /// <summary>
        /// Only has to exist for CanShow; at runtime it is deactivated along with the cell
        /// visibility pass.
        /// </summary>
        [SerializeField]
        private Button cellTemplate;
        /// <summary>
        /// Written to the grid's sizeDelta each time a challenge is prepared, with the grid
        /// anchored at its parent's centre.
        /// </summary>
        [SerializeField]
        private Vector2 gridSize = new Vector2(300f, 300f);
        /// <summary>
        /// cells, cellImages and selectedMarks are parallel arrays indexed like the answer mask;
        /// BindRuntimeGridCells rebuilds them for every challenge, and entries in the last two are
        /// null when a cell has no RawImage or no mark child.
        /// </summary>
        [SerializeField]
        private Button[] cells;
        [SerializeField]
        private RawImage[] cellImages;
        [SerializeField]
        private GameObject[] selectedMarks;
        [SerializeField]
        private string selectedMarkName = "SelectedMark";
        /// <summary>
        /// Side of the selection mark as a fraction of the cell; the inset below is its gap from
        /// the cell's top-left corner.
        /// </summary>
        [SerializeField, Range(0.1f, 0.8f)]
        private float selectedMarkSizeRatio = 0.42f;
        [SerializeField, Range(0f, 0.25f)]
        private float selectedMarkInsetRatio = 0.03f;
        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private Button resetButton;
        /// <summary>
        /// Shown when any cell differs from the answer mask.
        /// </summary>
        [SerializeField]
        private string wrongSelectionMessage = "Выберите все квадраты со светофором";

        /// <summary>
        /// The player's toggles for the active challenge; reallocated for each challenge and null
        /// while the page is hidden.
        /// </summary>
        private bool[] selectedCells;
        /// <summary>
        /// Listener delegates are kept so UnwireControls can pass the same instances to
        /// RemoveListener, which removes only an identical delegate.
        /// </summary>
        private UnityEngine.Events.UnityAction[] cellActions;
        private UnityEngine.Events.UnityAction nextAction;
        private UnityEngine.Events.UnityAction resetAction;
        /// <summary>
        /// Null means the Active* properties fall back to the draft fields.
        /// </summary>
        private Challenge activeChallenge;
        /// <summary>
        /// Filtered snapshot of the valid challenges, taken when the page is shown.
        /// </summary>
        private List<Challenge> activeChallenges;
        private int activeChallengeIndex;

        private int DraftCellCount => Mathf.Max(0, rows * columns);

        /// <summary>
        /// Largest cell count among the draft and every non-null stored challenge, valid or not; a
        /// 4x4 draft with a 3x6 challenge gives 18, so the grid must already hold 18 prepared
        /// cells.
        /// </summary>
        private int RequiredCellCount
        {
            get
            {
                var maxCellCount = DraftCellCount;
                if (challenges == null)
                    return maxCellCount;

                foreach (var challenge in challenges)
                {
                    if (challenge != null)
                        maxCellCount = Mathf.Max(maxCellCount, challenge.CellCount);
                }

                return maxCellCount;
            }
        }

        private int ActiveRows => activeChallenge?.Rows ?? rows;

        private int ActiveColumns => activeChallenge?.Columns ?? columns;

        private int ActiveCellCount => Mathf.Max(0, ActiveRows * ActiveColumns);

        /// <summary>
        /// An explicit texture takes precedence over the sprite's texture.
        /// </summary>
        private Texture DraftSourceTexture => captchaTexture != null ? captchaTexture : captchaSprite != null ? captchaSprite.texture : null;

        private Texture ActiveSourceTexture => activeChallenge != null ? activeChallenge.SourceTexture : DraftSourceTexture;

        /// <summary>
        /// Returns the challenge's own mask array, not a copy.
        /// </summary>
        private bool[] ActiveCorrectCells => activeChallenge != null ? activeChallenge.CorrectCells : correctCells;

        /// <summary>
        /// Exposes the draft mask as a [column, row] array: the getter builds a fresh copy, and the
        /// setter writes only the region that overlaps the current grid, so a 2-column by 3-row
        /// value on a 4x4 grid changes columns 0-1 of rows 0-2 only.
        /// </summary>
        private bool[,] DraftCorrectCellsGrid
        {
            get
            {
                EnsureDraftCorrectCellsSize();
                var grid = new bool[columns, rows];
                for (var row = 0; row < rows; row++)
                {
                    for (var column = 0; column < columns; column++)
                        grid[column, row] = correctCells[GetIndex(row, column)];
                }

                return grid;
            }
            set
            {
                if (value == null)
                    return;

                EnsureDraftCorrectCellsSize();
                var valueColumns = Mathf.Min(columns, value.GetLength(0));
                var valueRows = Mathf.Min(rows, value.GetLength(1));
                for (var row = 0; row < valueRows; row++)
                {
                    for (var column = 0; column < valueColumns; column++)
                        correctCells[GetIndex(row, column)] = value[column, row];
                }
            }
        }

        private bool DrawDraftCorrectCell(Rect rect, bool value, int column, int row)
        {
            return value;
        }

        /// <summary>
        /// Showing needs enough prepared cell buttons for the largest grid plus at least one
        /// playable challenge or a valid draft.
        /// </summary>
        protected override bool CanShow => HasGridSource() && HasRunnableChallenge();

        /// <summary>
        /// Clamps inspector edits and re-slices the draft image into the currently bound cells, so
        /// the preview follows each edit.
        /// </summary>
        private void OnValidate()
        {
            rows = Mathf.Max(1, rows);
            columns = Mathf.Max(1, columns);
            gridSize = new Vector2(Mathf.Max(1f, gridSize.x), Mathf.Max(1f, gridSize.y));
            selectedMarkSizeRatio = Mathf.Clamp(selectedMarkSizeRatio, 0.1f, 0.8f);
            selectedMarkInsetRatio = Mathf.Clamp(selectedMarkInsetRatio, 0f, 0.25f);
            editChallengeIndex = Mathf.Max(0, editChallengeIndex);
            EnsureDraftCorrectCellsSize();
            ApplyDraftImageToCells();
        }

        /// <summary>
        /// Order matters: PrepareGridForActiveChallenge replaces the cells, cellImages and
        /// selectedMarks arrays, so the selection array, images, listeners and marks must be set up
        /// after it.
        /// </summary>
        protected override void OnShown()
        {
            EnsureDraftCorrectCellsSize();
            StartChallengeSequence();
            PrepareGridForActiveChallenge();
            selectedCells = new bool[ActiveCellCount];
            ApplyActiveImageToCells();
            WireControls();
            RefreshCells();
            ClearError();
        }

        /// <summary>
        /// Unwiring comes first, while cellActions still holds the delegates that have to be
        /// removed.
        /// </summary>
        protected override void OnHidden()
        {
            UnwireControls();
            selectedCells = null;
            activeChallenge = null;
            activeChallenges = null;
            activeChallengeIndex = 0;
        }

        /// <summary>
        /// Indices outside the selection are ignored, and any valid toggle clears a visible error.
        /// </summary>
        private void ToggleCell(int index)
        {
            if (selectedCells == null || index < 0 || index >= selectedCells.Length)
                return;

            selectedCells[index] = !selectedCells[index];
            RefreshCell(index);
            ClearError();
        }

        /// <summary>
        /// Does nothing, with no error shown, if the mask or selection length differs from the
        /// active cell count; otherwise every cell must match exactly, so an extra selected cell
        /// fails too.
        /// </summary>
        private void SubmitSelection()
        {
            var currentCorrectCells = ActiveCorrectCells;
            if (currentCorrectCells == null || currentCorrectCells.Length != ActiveCellCount || selectedCells == null || selectedCells.Length != ActiveCellCount)
                return;

            // With mask [T,F,F,T] and selection [T,F,T,T], index 2 differs and the error is shown
            // without advancing.
            for (var i = 0; i < currentCorrectCells.Length; i++)
            {
                if (selectedCells[i] != currentCorrectCells[i])
                {
                    ShowError(wrongSelectionMessage);
                    return;
                }
            }

            // MoveToNextChallenge returns false after the last stored challenge or when the draft
            // is in play, which lets the captcha complete.
            if (MoveToNextChallenge())
                return;

            CompleteCaptcha();
        }

        private void ResetSelection()
        {
            if (selectedCells == null)
                return;

            for (var i = 0; i < selectedCells.Length; i++)
                selectedCells[i] = false;

            RefreshCells();
            ClearError();
        }

        /// <summary>
        /// Unwiring first keeps repeated calls from stacking duplicate listeners on the same
        /// buttons.
        /// </summary>
        private void WireControls()
        {
            UnwireControls();

            // Only cells that exist for the active grid get listeners, even if more buttons are
            // bound.
            var currentCellCount = Mathf.Min(ActiveCellCount, cells?.Length ?? 0);
            cellActions = new UnityEngine.Events.UnityAction[currentCellCount];
            for (var i = 0; i < currentCellCount; i++)
            {
                // The per-iteration copy is captured because a C# for-loop variable is shared
                // across iterations, and capturing i would make every lambda see its final value.
                var index = i;
                cellActions[i] = () => ToggleCell(index);
                if (cells[i] != null)
                    cells[i].onClick.AddListener(cellActions[i]);
            }

            nextAction = SubmitSelection;
            if (nextButton != null)
                nextButton.onClick.AddListener(nextAction);

            resetAction = ResetSelection;
            if (resetButton != null)
                resetButton.onClick.AddListener(resetAction);
        }

        /// <summary>
        /// Removes only the delegates this class added, so other listeners on these buttons stay in
        /// place.
        /// </summary>
        private void UnwireControls()
        {
            if (cells != null && cellActions != null)
            {
                for (var i = 0; i < cells.Length && i < cellActions.Length; i++)
                {
                    if (cells[i] != null && cellActions[i] != null)
                        cells[i].onClick.RemoveListener(cellActions[i]);
                }
            }

            if (nextButton != null && nextAction != null)
                nextButton.onClick.RemoveListener(nextAction);
            if (resetButton != null && resetAction != null)
                resetButton.onClick.RemoveListener(resetAction);

            cellActions = null;
            nextAction = null;
            resetAction = null;
        }

        /// <summary>
        /// Marks beyond the active cell count or the bound marks are left untouched.
        /// </summary>
        private void RefreshCells()
        {
            if (selectedMarks == null)
                return;

            var currentCellCount = Mathf.Min(ActiveCellCount, selectedMarks.Length);
            for (var i = 0; i < currentCellCount; i++)
                RefreshCell(i);
        }

        /// <summary>
        /// A cell's mark is shown exactly when that cell is selected.
        /// </summary>
        private void RefreshCell(int index)
        {
            if (index < 0 || selectedMarks == null || selectedCells == null || index >= selectedMarks.Length || index >= selectedCells.Length)
                return;

            if (selectedMarks[index] != null)
                selectedMarks[index].SetActive(selectedCells != null && selectedCells[index]);
        }

        [ContextMenu("Apply Draft Image To Cells")]
        private void ApplyDraftImageToCells()
        {
            ApplyImageToCells(DraftSourceTexture, GetDraftSourceUvRect(), rows, columns);
        }

        /// <summary>
        /// Setup copies the draft mask into the challenge's own array, so later draft edits do not
        /// change the stored challenge; the new entry becomes the one being edited.
        /// </summary>
        private void AddDraftChallenge()
        {
            EnsureDraftCorrectCellsSize();
            if (challenges == null)
                challenges = new List<Challenge>();

            var challenge = new Challenge();
            challenge.Setup(captchaSprite, captchaTexture, correctCells, rows, columns);
            challenges.Add(challenge);
            editChallengeIndex = challenges.Count - 1;
        }

        /// <summary>
        /// CopyToDraft clones the mask, and ResizeGrid then re-clamps the dimensions and re-slices
        /// the image into the bound cells.
        /// </summary>
        private void LoadChallengeToDraft()
        {
            if (!TryGetEditableChallenge(out var challenge))
                return;

            challenge.CopyToDraft(out captchaSprite, out captchaTexture, out rows, out columns, out correctCells);
            ResizeGrid();
        }

        /// <summary>
        /// Overwrites the selected stored challenge with the current draft image, grid size and
        /// mask.
        /// </summary>
        private void ReplaceChallengeFromDraft()
        {
            if (!TryGetEditableChallenge(out var challenge))
                return;

            EnsureDraftCorrectCellsSize();
            challenge.Setup(captchaSprite, captchaTexture, correctCells, rows, columns);
        }

        /// <summary>
        /// After removal the index is clamped to the new last entry, for example from 2 to 1 when
        /// one of three items was removed, or to 0 when the list is empty.
        /// </summary>
        private void RemoveChallenge()
        {
            if (challenges == null || editChallengeIndex < 0 || editChallengeIndex >= challenges.Count)
                return;

            challenges.RemoveAt(editChallengeIndex);
            editChallengeIndex = Mathf.Clamp(editChallengeIndex, 0, Mathf.Max(0, challenges.Count - 1));
        }

        [ContextMenu("Rebuild Grid Cells")]
        private void RebuildGridCells()
        {
            Debug.LogWarning("RebuildGridCells works only in the Unity editor.", this);
        }

        /// <summary>
        /// Binds the arrays to every prefixed child of the grid in name order without hiding cells
        /// or changing the layout, unlike BindRuntimeGridCells, which keeps only active cells up to
        /// the needed count.
        /// </summary>
        [ContextMenu("Auto Bind From Children")]
        private void AutoBindFromChildren()
        {
            var grid = ResolveImageGrid();
            var foundCells = GetGridCells(grid).ToArray();

            cells = foundCells;
            cellImages = foundCells.Select(button => button.GetComponent<RawImage>()).ToArray();
            selectedMarks = foundCells.Select(button => button.transform.Find(selectedMarkName)?.gameObject).ToArray();
            EnsureDraftCorrectCellsSize();
            ApplyDraftImageToCells();
        }

        private void ResizeGrid()
        {
            rows = Mathf.Max(1, rows);
            columns = Mathf.Max(1, columns);
            EnsureDraftCorrectCellsSize();
            ApplyDraftImageToCells();
        }

        private void ApplyActiveImageToCells()
        {
            ApplyImageToCells(ActiveSourceTexture, activeChallenge != null ? activeChallenge.GetSourceUvRect() : GetDraftSourceUvRect(), ActiveRows, ActiveColumns);
        }

        /// <summary>
        /// Every RawImage shows the same texture through its own uvRect slice, and its colour is
        /// reset to white so the slice is not tinted; with no texture or no images, the cells keep
        /// what they had.
        /// </summary>
        private void ApplyImageToCells(Texture sourceTexture, Rect sourceUvRect, int targetRows, int targetColumns)
        {
            if (sourceTexture == null || cellImages == null)
                return;

            // Cells beyond rows * columns or beyond the bound images are not touched.
            var cellCountLimit = Mathf.Min(Mathf.Max(0, targetRows * targetColumns), cellImages.Length);
            for (var index = 0; index < cellCountLimit; index++)
            {
                var image = cellImages[index];
                if (image == null)
                    continue;

                image.texture = sourceTexture;
                image.uvRect = GetCellUvRect(index, sourceUvRect, targetRows, targetColumns);
                image.color = Color.white;
            }
        }

        /// <summary>
        /// A null challenge list leaves activeChallenges null, and an empty filtered list leaves
        /// activeChallenge null; in both cases the draft is used.
        /// </summary>
        private void StartChallengeSequence()
        {
            activeChallenges = challenges?
                .Where(challenge => challenge != null && challenge.IsValid())
                .ToList();
            activeChallengeIndex = 0;
            activeChallenge = activeChallenges != null && activeChallenges.Count > 0
                ? activeChallenges[0]
                : null;
        }

        /// <summary>
        /// Advances past the end before returning false, so a completed sequence is not replayed by
        /// a later submit.
        /// </summary>
        private bool MoveToNextChallenge()
        {
            if (activeChallenges == null || activeChallenges.Count == 0)
                return false;

            activeChallengeIndex++;
            if (activeChallengeIndex >= activeChallenges.Count)
                return false;

            // Listeners must come off the old buttons before PrepareGridForActiveChallenge
            // replaces the cells array, or they would no longer be reachable for removal.
            UnwireControls();
            activeChallenge = activeChallenges[activeChallengeIndex];
            PrepareGridForActiveChallenge();
            selectedCells = new bool[ActiveCellCount];
            ApplyActiveImageToCells();
            WireControls();
            RefreshCells();
            ClearError();
            return true;
        }

        private bool IsDraftValid()
        {
            return DraftSourceTexture != null && correctCells != null && correctCells.Length == DraftCellCount;
        }

        /// <summary>
        /// Counts every prefixed cell, active or hidden, so cells deactivated for a smaller grid
        /// still count toward RequiredCellCount.
        /// </summary>
        private bool HasGridSource()
        {
            var grid = ResolveImageGrid();
            if (grid == null)
                return false;

            return cellTemplate != null && GetGridCells(grid).Count() >= RequiredCellCount;
        }

        /// <summary>
        /// A valid draft is enough on its own, even when no stored challenge is valid.
        /// </summary>
        private bool HasRunnableChallenge()
        {
            if (IsDraftValid())
                return true;

            return challenges != null && challenges.Any(challenge => challenge != null && challenge.IsValid());
        }

        private bool TryGetEditableChallenge(out Challenge challenge)
        {
            challenge = null;
            if (challenges == null || editChallengeIndex < 0 || editChallengeIndex >= challenges.Count)
                return false;

            challenge = challenges[editChallengeIndex];
            return challenge != null;
        }

        /// <summary>
        /// Keeps the leading flat entries when the size changes, so positions shift when columns
        /// change: going from 4x4 to 4 rows by 5 columns leaves old index 5 (row 1, column 1) at
        /// index 5, now row 1, column 0.
        /// </summary>
        private void EnsureDraftCorrectCellsSize()
        {
            var count = DraftCellCount;
            if (count <= 0)
            {
                correctCells = Array.Empty<bool>();
                return;
            }

            if (correctCells != null && correctCells.Length == count)
                return;

            var resized = new bool[count];
            if (correctCells != null)
                Array.Copy(correctCells, resized, Mathf.Min(correctCells.Length, resized.Length));

            correctCells = resized;
        }

        /// <summary>
        /// Row 0 is the top of the image, while UV y grows upward, so y is measured down from the
        /// top edge: index 5 on a 4x4 grid over (0,0,1,1) is row 1, column 1, giving Rect(0.25,
        /// 0.5, 0.25, 0.25).
        /// </summary>
        private static Rect GetCellUvRect(int index, Rect sourceRect, int targetRows, int targetColumns)
        {
            targetRows = Mathf.Max(1, targetRows);
            targetColumns = Mathf.Max(1, targetColumns);
            var row = index / targetColumns;
            var column = index % targetColumns;
            var cellWidth = sourceRect.width / targetColumns;
            var cellHeight = sourceRect.height / targetRows;
            var x = sourceRect.x + (column * cellWidth);
            var y = sourceRect.y + sourceRect.height - ((row + 1) * cellHeight);
            return new Rect(x, y, cellWidth, cellHeight);
        }

        /// <summary>
        /// Turns the sprite's pixel textureRect into normalised UVs, so a 256x256 sprite at x 256
        /// in a 512x256 atlas gives (0.5, 0, 0.5, 1); with an explicit texture or no usable sprite,
        /// the whole texture is used.
        /// </summary>
        private Rect GetDraftSourceUvRect()
        {
            if (captchaTexture != null || captchaSprite == null || captchaSprite.texture == null)
                return new Rect(0, 0, 1, 1);

            var texture = captchaSprite.texture;
            var textureRect = captchaSprite.textureRect;
            return new Rect(
                textureRect.x / texture.width,
                textureRect.y / texture.height,
                textureRect.width / texture.width,
                textureRect.height / texture.height);
        }

        /// <summary>
        /// Uses the draft column count, so it is only valid for the draft mask.
        /// </summary>
        private int GetIndex(int row, int column)
        {
            return (row * columns) + column;
        }

        /// <summary>
        /// The search includes inactive objects and matches the name case-insensitively; a found
        /// grid is cached, so the search runs only until it succeeds.
        /// </summary>
        private RectTransform ResolveImageGrid()
        {
            if (imageGrid != null)
                return imageGrid;

            var resolved = GetComponentsInChildren<RectTransform>(true)
                .FirstOrDefault(rect => rect != null && rect.name.Equals("ImageGrid", StringComparison.OrdinalIgnoreCase));
            if (resolved != null)
                imageGrid = resolved;

            return imageGrid;
        }

        /// <summary>
        /// Only direct children qualify, so buttons nested inside a cell are excluded, and numeric
        /// ordering puts Cell10 after Cell2. The result is lazy and is re-evaluated on each
        /// enumeration.
        /// </summary>
        private IEnumerable<Button> GetGridCells(RectTransform grid)
        {
            if (grid == null)
                return Enumerable.Empty<Button>();

            return grid.GetComponentsInChildren<Button>(true)
                .Where(button => button != null && button.transform.parent == grid && button.name.StartsWith(CellPrefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(button => GetCellNameIndex(button.name));
        }

        /// <summary>
        /// The size is applied before the layout, which reads the grid's size, and visibility is
        /// set before binding, which keeps only active cells.
        /// </summary>
        private void PrepareGridForActiveChallenge()
        {
            var grid = ResolveImageGrid();
            if (grid == null)
                return;

            var currentRows = ActiveRows;
            var currentColumns = ActiveColumns;
            var targetCount = Mathf.Max(0, currentRows * currentColumns);
            ApplyRuntimeGridSize(grid);
            ApplyRuntimeGridLayout(grid, currentRows, currentColumns);
            ApplyRuntimeCellVisibility(grid, targetCount);
            BindRuntimeGridCells(grid, targetCount);
        }

        /// <summary>
        /// Activates the first targetCount cells in name order, deactivates the rest, and re-lays
        /// out and hides every selection mark so no mark carries over from the previous challenge.
        /// </summary>
        private void ApplyRuntimeCellVisibility(RectTransform grid, int targetCount)
        {
            var gridCells = GetGridCells(grid).ToList();
            if (gridCells.Count < targetCount)
                Debug.LogWarning($"{nameof(TrafficLightsBrowserCaptcha)} needs {targetCount} prepared cells, but only {gridCells.Count} found. Rebuild the grid in the prefab.", this);

            for (var i = 0; i < gridCells.Count; i++)
            {
                var button = gridCells[i];
                if (button == null)
                    continue;

                var shouldEnable = i < targetCount;
                button.gameObject.SetActive(shouldEnable);

                var selectedMark = button.transform.Find(selectedMarkName);
                if (selectedMark != null)
                {
                    ApplySelectedMarkLayout(button);
                    selectedMark.gameObject.SetActive(false);
                }
            }

            if (cellTemplate != null)
                cellTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Because cells are taken in name order, index i in the bound arrays matches index i of
        /// the row-major answer mask.
        /// </summary>
        private void BindRuntimeGridCells(RectTransform grid, int targetCount)
        {
            var currentCells = GetGridCells(grid)
                .Where(button => button.gameObject.activeSelf)
                .Take(targetCount)
                .ToArray();

            cells = currentCells;
            cellImages = currentCells.Select(button => button.GetComponent<RawImage>()).ToArray();
            selectedMarks = currentCells.Select(button => button.transform.Find(selectedMarkName)?.gameObject).ToArray();
        }

        /// <summary>
        /// Places the mark in the cell's top-left corner through its anchors: size 0.42 with inset
        /// 0.03 gives anchorMin (0.03, 0.55) and anchorMax (0.45, 0.97).
        /// </summary>
        private void ApplySelectedMarkLayout(Button cell)
        {
            if (cell == null)
                return;

            var selectedMark = cell.transform.Find(selectedMarkName);
            if (selectedMark == null)
                return;

            var sizeRatio = Mathf.Clamp(selectedMarkSizeRatio, 0.1f, 0.8f);
            // The inset is capped at 1 - size so the mark cannot pass the cell edge; at size 0.8
            // the inset is at most 0.2.
            var insetRatio = Mathf.Min(Mathf.Clamp(selectedMarkInsetRatio, 0f, 0.25f), Mathf.Max(0f, 1f - sizeRatio));

            if (selectedMark is RectTransform selectedMarkRect)
            {
                selectedMarkRect.anchorMin = new Vector2(insetRatio, 1f - insetRatio - sizeRatio);
                selectedMarkRect.anchorMax = new Vector2(insetRatio + sizeRatio, 1f - insetRatio);
                selectedMarkRect.pivot = new Vector2(0.5f, 0.5f);
                selectedMarkRect.anchoredPosition = Vector2.zero;
                selectedMarkRect.sizeDelta = Vector2.zero;
            }

            var check = selectedMark.Find(CheckName);
            if (check is RectTransform checkRect)
            {
                checkRect.anchorMin = Vector2.zero;
                checkRect.anchorMax = Vector2.one;
                checkRect.offsetMin = Vector2.zero;
                checkRect.offsetMax = Vector2.zero;
                checkRect.pivot = new Vector2(0.5f, 0.5f);
                checkRect.anchoredPosition = Vector2.zero;
                checkRect.sizeDelta = Vector2.zero;
            }

            if (check == null)
                return;

            var text = check.GetComponent<TextMeshProUGUI>();
            if (text == null)
                return;

            text.enableAutoSizing = true;
            text.fontSizeMin = 1f;
            text.fontSizeMax = 200f;
            text.alignment = TextAlignmentOptions.Center;
            text.raycastTarget = false;
        }

        /// <summary>
        /// Makes the cells square and as large as fits: a 300x300 grid with no padding, spacing 5
        /// and 4 columns leaves 285 / 4 = 71.25, which is floored to 71. The fixed column count
        /// makes the layout wrap into the right number of rows; without a GridLayoutGroup nothing
        /// changes.
        /// </summary>
        private void ApplyRuntimeGridLayout(RectTransform grid, int targetRows, int targetColumns)
        {
            var layoutGroup = grid.GetComponent<GridLayoutGroup>();
            if (layoutGroup == null)
                return;

            targetRows = Mathf.Max(1, targetRows);
            targetColumns = Mathf.Max(1, targetColumns);
            var gridSize = GetRuntimeRectSize(grid);
            var availableWidth = Mathf.Max(1f, gridSize.x - layoutGroup.padding.left - layoutGroup.padding.right - (layoutGroup.spacing.x * Mathf.Max(0, targetColumns - 1)));
            var availableHeight = Mathf.Max(1f, gridSize.y - layoutGroup.padding.top - layoutGroup.padding.bottom - (layoutGroup.spacing.y * Mathf.Max(0, targetRows - 1)));
            var cellLayoutSize = Mathf.Floor(Mathf.Min(availableWidth / targetColumns, availableHeight / targetRows));
            layoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layoutGroup.constraintCount = targetColumns;
            layoutGroup.cellSize = new Vector2(cellLayoutSize, cellLayoutSize);
        }

        /// <summary>
        /// Centre anchors make sizeDelta equal to the grid's actual size, independent of the
        /// parent.
        /// </summary>
        private void ApplyRuntimeGridSize(RectTransform grid)
        {
            if (grid == null)
                return;

            grid.anchorMin = new Vector2(0.5f, 0.5f);
            grid.anchorMax = new Vector2(0.5f, 0.5f);
            grid.sizeDelta = gridSize;
        }

        /// <summary>
        /// Used when the rect has not been laid out yet: a stretched axis is the parent size times
        /// the anchor span plus sizeDelta, a fixed axis is sizeDelta, and the result is at least 1
        /// on each axis.
        /// </summary>
        private static Vector2 GetRuntimeRectSize(RectTransform rect)
        {
            var size = rect.rect.size;
            if (size.x > 0f && size.y > 0f)
                return size;

            if (rect.parent is RectTransform parent)
            {
                var parentSize = parent.rect.size;
                size = new Vector2(
                    Mathf.Abs(rect.anchorMax.x - rect.anchorMin.x) > 0f ? (parentSize.x * Mathf.Abs(rect.anchorMax.x - rect.anchorMin.x)) + rect.sizeDelta.x : rect.sizeDelta.x,
                    Mathf.Abs(rect.anchorMax.y - rect.anchorMin.y) > 0f ? (parentSize.y * Mathf.Abs(rect.anchorMax.y - rect.anchorMin.y)) + rect.sizeDelta.y : rect.sizeDelta.y);
            }

            return new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
        }

        /// <summary>
        /// Reads only the digits right after the prefix, so Cell12 gives 12, while Cell_3, a bare
        /// prefix or a digit run too long for int gives int.MaxValue and sorts last.
        /// </summary>
        private static int GetCellNameIndex(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Length <= CellPrefix.Length)
                return int.MaxValue;

            var suffix = new string(name.Skip(CellPrefix.Length).TakeWhile(char.IsDigit).ToArray());
            return int.TryParse(suffix, out var value) ? value : int.MaxValue;
        }

        /// <summary>
        /// One stored puzzle with the same image, grid and row-major mask layout as the draft
        /// fields.
        /// </summary>
        [Serializable]
        private sealed class Challenge
        {
            [SerializeField, HideInInspector]
            private int rows = 4;
            [SerializeField, HideInInspector]
            private int columns = 4;
            [SerializeField]
            private Sprite sprite;
            [SerializeField]
            private Texture texture;
            [SerializeField, HideInInspector]
            private bool[] correctCells = Array.Empty<bool>();

            public Texture SourceTexture => texture != null ? texture : sprite != null ? sprite.texture : null;

            public bool[] CorrectCells => correctCells;

            public int Rows => rows;

            public int Columns => columns;

            public int CellCount => Mathf.Max(0, rows * columns);

            /// <summary>
            /// Same [column, row] view as DraftCorrectCellsGrid, but over this challenge's own mask
            /// and dimensions.
            /// </summary>
            private bool[,] CorrectCellsGrid
            {
                get
                {
                    EnsureSize(rows, columns);
                    var grid = new bool[columns, rows];
                    for (var row = 0; row < rows; row++)
                    {
                        for (var column = 0; column < columns; column++)
                            grid[column, row] = correctCells[GetIndex(row, column)];
                    }

                    return grid;
                }
                set
                {
                    if (value == null)
                        return;

                    EnsureSize(rows, columns);
                    var valueColumns = Mathf.Min(columns, value.GetLength(0));
                    var valueRows = Mathf.Min(rows, value.GetLength(1));
                    for (var row = 0; row < valueRows; row++)
                    {
                        for (var column = 0; column < valueColumns; column++)
                            correctCells[GetIndex(row, column)] = value[column, row];
                    }
                }
            }

            private bool DrawChallengeCorrectCell(Rect rect, bool value, int column, int row)
            {
                return value;
            }

            /// <summary>
            /// SetGridSize resizes the mask while keeping its old entries, and the source mask then
            /// overwrites the leading entries; if the source is shorter, the remaining cells keep
            /// their previous values.
            /// </summary>
            public void Setup(Sprite sourceSprite, Texture sourceTexture, bool[] sourceCorrectCells, int newRows, int newColumns)
            {
                sprite = sourceSprite;
                texture = sourceTexture;
                SetGridSize(newRows, newColumns);
                if (sourceCorrectCells != null)
                    Array.Copy(sourceCorrectCells, correctCells, Mathf.Min(sourceCorrectCells.Length, correctCells.Length));
            }

            /// <summary>
            /// Hands back a clone of the mask, so editing the draft afterwards does not alter this
            /// challenge.
            /// </summary>
            public void CopyToDraft(out Sprite targetSprite, out Texture targetTexture, out int targetRows, out int targetColumns, out bool[] targetCorrectCells)
            {
                targetSprite = sprite;
                targetTexture = texture;
                targetRows = rows;
                targetColumns = columns;
                targetCorrectCells = correctCells != null ? (bool[])correctCells.Clone() : Array.Empty<bool>();
            }

            /// <summary>
            /// Dimensions are clamped to at least 1, and the mask is resized to match.
            /// </summary>
            public void SetGridSize(int newRows, int newColumns)
            {
                rows = Mathf.Max(1, newRows);
                columns = Mathf.Max(1, newColumns);
                EnsureSize(rows, columns);
            }

            /// <summary>
            /// A mask resized by SetGridSize always matches the cell count, so a challenge built
            /// through Setup fails mainly when it has no image.
            /// </summary>
            public bool IsValid()
            {
                return SourceTexture != null && correctCells != null && correctCells.Length == CellCount;
            }

            /// <summary>
            /// Same sprite-to-UV conversion as the draft's, so an explicit texture is used whole.
            /// </summary>
            public Rect GetSourceUvRect()
            {
                if (texture != null || sprite == null || sprite.texture == null)
                    return new Rect(0, 0, 1, 1);

                var currentTexture = sprite.texture;
                var textureRect = sprite.textureRect;
                return new Rect(
                    textureRect.x / currentTexture.width,
                    textureRect.y / currentTexture.height,
                    textureRect.width / currentTexture.width,
                    textureRect.height / currentTexture.height);
            }

            /// <summary>
            /// Keeps the leading flat entries, with the same position shift as the draft version
            /// when the column count changes.
            /// </summary>
            private void EnsureSize(int targetRows, int targetColumns)
            {
                var count = Mathf.Max(0, targetRows * targetColumns);
                if (correctCells != null && correctCells.Length == count)
                    return;

                var resized = new bool[count];
                if (correctCells != null)
                    Array.Copy(correctCells, resized, Mathf.Min(correctCells.Length, resized.Length));

                correctCells = resized;
            }

            /// <summary>
            /// Uses this challenge's own column count rather than the draft's.
            /// </summary>
            private int GetIndex(int row, int column)
            {
                return (row * columns) + column;
            }
        }
    }
}
