/*
 * Runs a picture-selection captcha as a series of challenges, each laying out its valid answers in
 * shuffled order over buttons that already sit in a grid. OnShown fills missing references, keeps
 * only the valid challenges and shows the first one. ShowActiveChallenge lays out the grid, binds
 * the cells, shuffles and renders them, then wires the buttons. Cell i shows answer order[i] and
 * is marked when selectedItems[i] is true. SubmitSelection moves to the next challenge when the
 * marks match, or calls CompleteCaptcha after the last one. OnHidden unwires the buttons and
 * clears that state.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class SelectEntitiesCaptcha : Game.Windows.BrowserCaptcha
{
    /// <summary>
    /// Grid children count as cells only when their name starts with this prefix, in any case, and
    /// the digits after it set their order.
    /// </summary>
    private const string ItemPrefix = "Cell";
    /// <summary>
    /// Name used to find the template button when none is assigned. The template is never treated
    /// as a cell and is kept hidden.
    /// </summary>
    private const string ItemTemplateName = "Template[Cell]";
    /// <summary>
    /// Challenges are played in list order, and only those whose IsValid returns true are used.
    /// </summary>
    [SerializeField] private List<Challenge> challenges = new List<Challenge>();
    [SerializeField] private int columns = 3;
    [SerializeField] private Vector2 gridSize = new Vector2(250f, 250f);
    [SerializeField] private string selectedMarkName = "SelectedMark";
    /// <summary>
    /// Fraction of the cell's width and height that the selection mark covers.
    /// ApplySelectedMarkLayout clamps it again.
    /// </summary>
    [SerializeField, Range(0.1f, 0.8f)] private float selectedMarkSizeRatio = 0.42f;
    [SerializeField, Range(0f, 0.25f)] private float selectedMarkInsetRatio = 0.03f;
    [SerializeField] private string heading = "Выберите правильные картинки";
    [SerializeField] private string wrongSelectionMessage = "Выбраны неправильные картинки";
    [SerializeField] private RectTransform imageGrid;
    [SerializeField] private Button itemTemplate;
    [SerializeField] private TMP_Text headingText;
    [SerializeField] private TMP_Text targetText;
    [SerializeField] private TMP_Text counterText;
    /// <summary>
    /// items, itemImages and selectedMarks are rebuilt by BindItems for each challenge. Index i in
    /// each array refers to the same cell, and elements may be null.
    /// </summary>
    [SerializeField] private Button[] items;
    [SerializeField] private RawImage[] itemImages;
    [SerializeField] private GameObject[] selectedMarks;
    [SerializeField] private Button nextButton;
    [SerializeField] private Button resetButton;
    /// <summary>
    /// Maps each shown cell to an index in the challenge's valid answers. It is reshuffled on every
    /// reset.
    /// </summary>
    private readonly List<int> order = new List<int>();
    /// <summary>
    /// Runs parallel to order. It is null while hidden, which makes ToggleItem and RefreshItems do
    /// nothing.
    /// </summary>
    private bool[] selectedItems;
    /// <summary>
    /// The delegates are kept so UnwireControls can remove the very instances that were added.
    /// </summary>
    private UnityEngine.Events.UnityAction[] itemActions;
    private UnityEngine.Events.UnityAction nextAction;
    private UnityEngine.Events.UnityAction resetAction;
    private List<Challenge> activeChallenges;
    private Challenge activeChallenge;
    private int activeChallengeIndex;

    private void AddChallenge()
    {
        challenges ??= new List<Challenge>();
        challenges.Add(new Challenge());
    }

    /// <summary>
    /// Zero when no challenge is active.
    /// </summary>
    private int ActiveAnswerCount => activeChallenge?.AnswerCount ?? 0;
    /// <summary>
    /// Needs a grid, a template and at least one cell, plus at least one valid challenge.
    /// HasPreparedItems may also assign itemTemplate.
    /// </summary>
    protected override bool CanShow => HasPreparedItems() && challenges != null && challenges.Any(challenge => challenge != null && challenge.IsValid());

    /// <summary>
    /// Keeps values entered in the editor in range: at least one column, a grid of at least 1x1,
    /// and the mark ratios within their Range bounds.
    /// </summary>
    private void OnValidate()
    {
        columns = Mathf.Max(1, columns);
        gridSize = new Vector2(Mathf.Max(1f, gridSize.x), Mathf.Max(1f, gridSize.y));
        selectedMarkSizeRatio = Mathf.Clamp(selectedMarkSizeRatio, 0.1f, 0.8f);
        selectedMarkInsetRatio = Mathf.Clamp(selectedMarkInsetRatio, 0f, 0.25f);
    }

    /// <summary>
    /// The order matters: references must be found before the challenge list is built, and
    /// activeChallenge must be set before it can be shown.
    /// </summary>
    protected override void OnShown()
    {
        ResolveReferences();
        StartChallengeSequence();
        ShowActiveChallenge();
    }

    protected override void OnHidden()
    {
        UnwireControls();
        HidePreparedItems();
        order.Clear();
        selectedItems = null;
        activeChallenges = null;
        activeChallenge = null;
        activeChallengeIndex = 0;
    }

    [System.Serializable]
    private sealed class Challenge
    {
        [SerializeField] private string title;
        [SerializeField] private List<Answer> answers = new List<Answer>();

        public string Title => title;
        public List<Answer> Answers => answers;
        /// <summary>
        /// Counts the answers that are not null and have a texture, matching the length of
        /// GetValidAnswers.
        /// </summary>
        public int AnswerCount => answers?.Count(answer => answer != null && answer.IsValid) ?? 0;

        private void AddAnswer()
        {
            answers ??= new List<Answer>();
            answers.Add(new Answer());
        }

        /// <summary>
        /// Needs at least one usable answer marked correct. A challenge with only wrong pictures is
        /// skipped.
        /// </summary>
        public bool IsValid()
        {
            return answers != null
                && answers.Any(answer => answer != null && answer.IsValid)
                && answers.Any(answer => answer != null && answer.IsValid && answer.IsCorrect);
        }
    }

    [System.Serializable]
    private sealed class Answer
    {
        /// <summary>
        /// Used only when texture is unset.
        /// </summary>
        [SerializeField, HideInInspector] private Sprite sprite;
        [SerializeField] private Texture texture;
        [SerializeField] private bool isCorrect;

        public bool IsCorrect => isCorrect;
        /// <summary>
        /// An assigned texture wins over the sprite's atlas texture.
        /// </summary>
        public Texture SourceTexture => texture != null ? texture : sprite != null ? sprite.texture : null;
        /// <summary>
        /// The full rect when texture is set, otherwise the sprite's region in its atlas.
        /// </summary>
        public Rect UvRect => GetSourceUvRect(sprite, texture);
        public bool IsValid => SourceTexture != null;
    }

    /// <summary>
    /// Flips one cell's mark, ignores indexes outside the current selection, and clears any shown
    /// error.
    /// </summary>
    private void ToggleItem(int index)
    {
        if (selectedItems == null || index < 0 || index >= selectedItems.Length) return;

        selectedItems[index] = !selectedItems[index];
        RefreshItem(index);
        ClearError();
    }

    private void SubmitSelection()
    {
        if (activeChallenge == null || selectedItems == null) return;

        var answers = GetValidAnswers(activeChallenge);
        // Returns without feedback if the selection no longer matches the current order.
        if (selectedItems.Length != order.Count) return;

        // Every shown cell must match its answer exactly. A correct picture left unmarked fails
        // the check just as a wrong picture that is marked does; answers past the cells are
        // hidden and left out.
        var count = Mathf.Min(order.Count, items?.Length ?? 0);
        for (var i = 0; i < count; i++)
        {
            // order[i] turns the cell's position back into its index among the valid answers.
            var answer = answers[order[i]];
            if (selectedItems[i] != answer.IsCorrect)
            {
                ShowError(wrongSelectionMessage);
                return;
            }
        }

        // MoveToNextChallenge renders the next challenge and returns true. After the last one it
        // returns false, so the captcha completes.
        if (MoveToNextChallenge()) return;

        CompleteCaptcha();
    }

    /// <summary>
    /// Reshuffles the pictures, and the new selection array clears every mark.
    /// </summary>
    private void ResetSelection()
    {
        ShuffleAndRenderItems();
        ClearError();
    }

    private void StartChallengeSequence()
    {
        // CanShow required one valid challenge, but if none remain activeChallenge is null and
        // ShowActiveChallenge does nothing.
        activeChallenges = challenges.Where(challenge => challenge != null && challenge.IsValid()).ToList();
        activeChallengeIndex = 0;
        activeChallenge = activeChallenges.Count > 0 ? activeChallenges[0] : null;
    }

    private bool MoveToNextChallenge()
    {
        // The index is raised before the bounds check, so it can end one past the last challenge.
        activeChallengeIndex++;
        if (activeChallenges == null || activeChallengeIndex >= activeChallenges.Count) return false;

        activeChallenge = activeChallenges[activeChallengeIndex];
        ShowActiveChallenge();
        return true;
    }

    private void ShowActiveChallenge()
    {
        if (activeChallenge == null) return;

        // Runs before PrepareItems replaces the items array, because UnwireControls pairs items[i]
        // with itemActions[i]. Rebinding first would remove listeners from the wrong buttons.
        UnwireControls();

        if (headingText != null)
        {
            headingText.text = heading;
        }

        if (targetText != null)
        {
            // A blank title falls back to the general heading.
            targetText.text = string.IsNullOrWhiteSpace(activeChallenge.Title)
                ? heading
                : activeChallenge.Title;
        }

        if (counterText != null)
        {
            // For the second of three challenges this reads "2/3".
            counterText.text = $"{activeChallengeIndex + 1}/{activeChallenges.Count}";
        }

        // PrepareItems must bind the cell arrays before rendering, and WireControls needs the new
        // order.Count.
        PrepareItems();
        ShuffleAndRenderItems();
        WireControls();
        ClearError();
    }

    private void ShuffleAndRenderItems()
    {
        if (activeChallenge == null) return;

        var answers = GetValidAnswers(activeChallenge);
        order.Clear();
        // order starts as 0..n-1 and is then permuted, so each answer appears exactly once.
        for (var i = 0; i < answers.Count; i++) order.Add(i);

        Shuffle(order);

        // A fresh array leaves every cell unmarked.
        selectedItems = new bool[order.Count];
        RenderItems(answers);
        RefreshItems();
    }

    private void RenderItems(IReadOnlyList<Answer> answers)
    {
        // Only min(answers, bound cells) are shown. Answers beyond that are not displayed.
        var count = Mathf.Min(order.Count, items?.Length ?? 0);

        for (var i = 0; i < (items?.Length ?? 0); i++)
        {
            if (items[i] != null) items[i].gameObject.SetActive(i < count);
        }

        for (var i = 0; i < count; i++)
        {
            var answer = answers[order[i]];
            var image = i < (itemImages?.Length ?? 0) ? itemImages[i] : null;
            if (image == null) continue;

            image.texture = answer.SourceTexture;
            image.uvRect = answer.UvRect;
            // White keeps the picture untinted.
            image.color = Color.white;
        }
    }

    private void PrepareItems()
    {
        var grid = ResolveImageGrid();
        if (grid == null) return;

        ApplyGridSize(grid);
        ApplyGridLayout(grid, ActiveAnswerCount);
        BindItems(grid, ActiveAnswerCount);
        ApplyItemVisibility(ActiveAnswerCount);
    }

    private void BindItems(RectTransform grid, int targetCount)
    {
        // Takes the first targetCount cells in name order and warns when the prefab has too few.
        var preparedItems = GetGridItems(grid).Take(targetCount).ToArray();
        if (preparedItems.Length < targetCount)
        {
            Debug.LogWarning($"{nameof(SelectEntitiesCaptcha)} needs {targetCount} prepared items, but only {preparedItems.Length} found. Rebuild the items in the prefab.", this);
        }

        items = preparedItems;
        itemImages = preparedItems.Select(button => button.GetComponent<RawImage>()).ToArray();
        selectedMarks = preparedItems.Select(button => button.transform.Find(selectedMarkName)?.gameObject).ToArray();
    }

    private void ApplyItemVisibility(int targetCount)
    {
        var grid = ResolveImageGrid();
        if (grid == null) return;

        // Walks every cell, not only the bound ones. Cells past targetCount are hidden, and all
        // marks are laid out and switched off.
        var preparedItems = GetGridItems(grid).ToList();
        for (var i = 0; i < preparedItems.Count; i++)
        {
            var item = preparedItems[i];
            if (item == null) continue;

            item.gameObject.SetActive(i < targetCount);
            ApplySelectedMarkLayout(item);
            var mark = item.transform.Find(selectedMarkName);
            if (mark != null) mark.gameObject.SetActive(false);
        }

        if (itemTemplate != null) itemTemplate.gameObject.SetActive(false);
    }

    private void WireControls()
    {
        UnwireControls();

        var count = Mathf.Min(order.Count, items?.Length ?? 0);
        // One action per visible cell.
        itemActions = new UnityEngine.Events.UnityAction[count];
        for (var i = 0; i < count; i++)
        {
            // A per-iteration copy, so each closure toggles its own cell rather than the final
            // loop value.
            var index = i;
            itemActions[i] = () => ToggleItem(index);
            if (items[i] != null) items[i].onClick.AddListener(itemActions[i]);
        }

        nextAction = SubmitSelection;
        if (nextButton != null) nextButton.onClick.AddListener(nextAction);

        resetAction = ResetSelection;
        if (resetButton != null) resetButton.onClick.AddListener(resetAction);
    }

    private void UnwireControls()
    {
        if (items != null && itemActions != null)
        {
            for (var i = 0; i < items.Length && i < itemActions.Length; i++)
            {
                if (items[i] != null && itemActions[i] != null) items[i].onClick.RemoveListener(itemActions[i]);
            }
        }

        if (nextButton != null && nextAction != null) nextButton.onClick.RemoveListener(nextAction);
        if (resetButton != null && resetAction != null) resetButton.onClick.RemoveListener(resetAction);

        // Cleared so a second call removes nothing twice.
        itemActions = null;
        nextAction = null;
        resetAction = null;
    }

    private void RefreshItems()
    {
        if (selectedItems == null) return;

        for (var i = 0; i < selectedItems.Length; i++) RefreshItem(i);
    }

    private void RefreshItem(int index)
    {
        // Any index outside either array is ignored.
        if (selectedMarks == null || selectedItems == null || index < 0 || index >= selectedMarks.Length || index >= selectedItems.Length) return;

        if (selectedMarks[index] != null) selectedMarks[index].SetActive(selectedItems[index]);
    }

    private void HidePreparedItems()
    {
        var grid = ResolveImageGrid();
        if (grid == null) return;

        foreach (var item in GetGridItems(grid))
        {
            if (item != null) item.gameObject.SetActive(false);
        }

        if (itemTemplate != null) itemTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reports whether a grid, a template and at least one cell exist, looking up the template by
    /// name if needed.
    /// </summary>
    private bool HasPreparedItems()
    {
        // This lookup runs when the field is empty, unassigned (fake-null) or destroyed.
        if (itemTemplate == null)
        {
            itemTemplate = FindComponent<Button>(ItemTemplateName);
        }

        var grid = ResolveImageGrid();
        return grid != null && itemTemplate != null && GetGridItems(grid).Any();
    }

    private void ResolveReferences()
    {
        // Fills only unset references by child name through FindComponent. References already
        // assigned are kept.
        if (imageGrid == null) imageGrid = FindComponent<RectTransform>("ImageGrid");
        if (itemTemplate == null) itemTemplate = FindComponent<Button>(ItemTemplateName);
        if (headingText == null) headingText = FindComponent<TMP_Text>("HeadingText");
        if (targetText == null) targetText = FindComponent<TMP_Text>("TargetText");
        if (counterText == null) counterText = FindComponent<TMP_Text>("CaptchaProgress");
        if (nextButton == null) nextButton = FindComponent<Button>("NextButton");
        if (resetButton == null) resetButton = FindComponent<Button>("ResetButton");
    }

    private RectTransform ResolveImageGrid()
    {
        if (imageGrid == null) imageGrid = FindComponent<RectTransform>("ImageGrid");
        return imageGrid;
    }

    private IEnumerable<Button> GetGridItems(RectTransform grid)
    {
        if (grid == null) return Enumerable.Empty<Button>();

        // Inactive children are included. Only direct children of the grid count. Ordering is
        // numeric, so Cell2 comes before Cell10, and names without digits go last.
        return grid.GetComponentsInChildren<Button>(true)
            .Where(button => button != null && button != itemTemplate && button.transform.parent == grid && button.name.StartsWith(ItemPrefix, System.StringComparison.OrdinalIgnoreCase))
            .OrderBy(button => GetItemNameIndex(button.name));
    }

    private void ApplyGridSize(RectTransform grid)
    {
        if (grid == null) return;

        // With equal center anchors, sizeDelta becomes the grid's actual size.
        grid.anchorMin = new Vector2(0.5f, 0.5f);
        grid.anchorMax = new Vector2(0.5f, 0.5f);
        grid.sizeDelta = gridSize;
    }

    private void ApplyGridLayout(RectTransform grid, int itemCount)
    {
        var layout = grid != null ? grid.GetComponent<GridLayoutGroup>() : null;
        if (layout == null) return;

        var columnsCount = Mathf.Max(1, columns);
        // For example, 8 items in 3 columns gives ceil(8/3) = 3 rows. Zero items still yields 1
        // row.
        var rows = Mathf.Max(1, Mathf.CeilToInt((float)Mathf.Max(1, itemCount) / columnsCount));
        var availableSize = GetRuntimeRectSize(grid);
        // For example, a width of 250, padding 10+10 and spacing 5 across 3 columns leaves 220, so
        // 73.33 per cell. The smaller of the two axes is floored, giving square cells of 73.
        var horizontalSpace = Mathf.Max(1f, availableSize.x - layout.padding.left - layout.padding.right - (layout.spacing.x * Mathf.Max(0, columnsCount - 1)));
        var verticalSpace = Mathf.Max(1f, availableSize.y - layout.padding.top - layout.padding.bottom - (layout.spacing.y * Mathf.Max(0, rows - 1)));
        var cellSize = Mathf.Floor(Mathf.Min(horizontalSpace / columnsCount, verticalSpace / rows));

        layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        layout.constraintCount = columnsCount;
        layout.cellSize = new Vector2(cellSize, cellSize);
    }

    private static List<Answer> GetValidAnswers(Challenge challenge)
    {
        return (challenge.Answers ?? new List<Answer>())
            .Where(answer => answer != null && answer.IsValid)
            .ToList();
    }

    /// <summary>
    /// Fisher–Yates shuffle. The int Random.Range excludes its upper bound, so i+1 lets an element
    /// stay in place.
    /// </summary>
    private static void Shuffle<T>(IList<T> values)
    {
        for (var i = values.Count - 1; i > 0; i--)
        {
            var random = Random.Range(0, i + 1);
            var value = values[i];
            values[i] = values[random];
            values[random] = value;
        }
    }

    private static Rect GetSourceUvRect(Sprite sprite, Texture texture)
    {
        // Returns the full 0..1 rect when a texture is used or the sprite has no texture.
        if (texture != null || sprite == null || sprite.texture == null) return new Rect(0f, 0f, 1f, 1f);

        var spriteTexture = sprite.texture;
        var spriteRect = sprite.textureRect;
        // For example, a 64x64 region at (64,0) in a 256x128 atlas gives (0.25, 0, 0.25, 0.5).
        return new Rect(
            spriteRect.x / spriteTexture.width,
            spriteRect.y / spriteTexture.height,
            spriteRect.width / spriteTexture.width,
            spriteRect.height / spriteTexture.height);
    }

    private void ApplySelectedMarkLayout(Button item)
    {
        if (item == null) return;

        var mark = item.transform.Find(selectedMarkName);
        if (mark == null) return;

        var markSizeRatio = Mathf.Clamp(selectedMarkSizeRatio, 0.1f, 0.8f);
        // The inset is capped at 1 - size so the mark stays inside the cell. With 0.42 and 0.03,
        // the anchors run x 0.03–0.45 and y 0.55–0.97, placing the mark in the top-left corner.
        var markInsetRatio = Mathf.Min(Mathf.Clamp(selectedMarkInsetRatio, 0f, 0.25f), Mathf.Max(0f, 1f - markSizeRatio));
        var rect = mark as RectTransform;
        if (rect != null)
        {
            rect.anchorMin = new Vector2(markInsetRatio, 1f - markInsetRatio - markSizeRatio);
            rect.anchorMax = new Vector2(markInsetRatio + markSizeRatio, 1f - markInsetRatio);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            // Zero offsets make the mark fill exactly its anchor box.
            rect.sizeDelta = Vector2.zero;
        }
    }

    /// <summary>
    /// Before layout has run, rect.size can be zero. The size is then estimated as parent size
    /// times anchor span plus sizeDelta. With the centered anchors set by ApplyGridSize, the span
    /// is 0, so the result is gridSize. Each axis is at least 1.
    /// </summary>
    private static Vector2 GetRuntimeRectSize(RectTransform rect)
    {
        var size = rect.rect.size;
        if (size.x > 0f && size.y > 0f) return size;

        var parentRect = rect.parent as RectTransform;
        if (parentRect != null)
        {
            var parentSize = parentRect.rect.size;
            size = new Vector2(
                Mathf.Abs(rect.anchorMax.x - rect.anchorMin.x) > 0f ? parentSize.x * Mathf.Abs(rect.anchorMax.x - rect.anchorMin.x) + rect.sizeDelta.x : rect.sizeDelta.x,
                Mathf.Abs(rect.anchorMax.y - rect.anchorMin.y) > 0f ? parentSize.y * Mathf.Abs(rect.anchorMax.y - rect.anchorMin.y) + rect.sizeDelta.y : rect.sizeDelta.y);
        }

        return new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
    }

    /// <summary>
    /// "Cell12" gives 12. "Cell" and "CellA" give int.MaxValue and sort last. The prefix is skipped
    /// by length, since GetGridItems already matched it.
    /// </summary>
    private static int GetItemNameIndex(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || name.Length <= ItemPrefix.Length) return int.MaxValue;

        var indexText = new string(name.Skip(ItemPrefix.Length).TakeWhile(char.IsDigit).ToArray());
        return int.TryParse(indexText, out var index) ? index : int.MaxValue;
    }
}
