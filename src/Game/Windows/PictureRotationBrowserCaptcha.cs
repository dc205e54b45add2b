/*
 * Runs a 6×6 picture puzzle. One texture or sprite region is sliced across 36 cell buttons, each
 * starting a random number of quarter turns out of place. Each click turns a cell a further 90
 * degrees clockwise with an eased tween. OnShown must run its steps in order: find references,
 * collect and size the grid's child buttons, assign texture slices, shuffle rotations, then attach
 * click handlers. A cell counts as solved by reading rotationSteps against its bit mask, not the
 * animated angle, so a check during a tween already sees the new step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pixelplacement;
using Pixelplacement.TweenSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
	public sealed class PictureRotationBrowserCaptcha : BrowserCaptcha
	{
		private const int Rows = 6;

		private const int Columns = 6;

		/// <summary>
		/// Must equal Rows times Columns (6 × 6); every per-cell array and the CanShow check use
		/// this count.
		/// </summary>
		private const int CellCount = 36;

		private const float QuarterTurn = 90f;

		private const string CellPrefix = "Cell";

		[SerializeField]
		private Vector2 gridSize = new Vector2(250f, 250f);

		[SerializeField]
		private Sprite captchaSprite;

		[SerializeField]
		private Texture captchaTexture;

		[SerializeField]
		private string heading = "Соберите картинку";

		[SerializeField]
		private string target = "Поворачивайте фрагменты";

		[SerializeField]
		private string wrongSelectionMessage = "Картинка еще не собрана";

		/// <summary>
		/// Bit n of each entry marks n quarter turns as a correct pose for that cell; e.g. 1
		/// accepts only the unrotated cell and 5 (bits 0 and 2) also accepts it upside down. Only
		/// the low four bits are read.
		/// </summary>
		[SerializeField]
		private int[] acceptedRotationMasks = new int[CellCount];

		[SerializeField]
		private float rotationDuration = 0.22f;

		/// <summary>
		/// When set, the captcha completes as soon as a finished rotation leaves every cell solved,
		/// without waiting for Submit.
		/// </summary>
		[SerializeField]
		private bool autoCompleteWhenSolved;

		[SerializeField]
		private RectTransform imageGrid;

		[SerializeField]
		private Button cellTemplate;

		[SerializeField]
		private TMP_Text headingText;

		[SerializeField]
		private TMP_Text targetText;

		[SerializeField]
		private TMP_Text counterText;

		[SerializeField]
		private Button[] cells;

		[SerializeField]
		private RawImage[] cellImages;

		[SerializeField]
		private Button nextButton;

		[SerializeField]
		private Button resetButton;

		/// <summary>
		/// Logical rotation per cell, kept in 0–3 quarter turns; this, not the drawn angle, decides
		/// whether a cell is solved.
		/// </summary>
		private readonly int[] rotationSteps = new int[CellCount];

		/// <summary>
		/// Angle in degrees currently drawn for each cell, updated on every tween frame through
		/// SetCellAngle.
		/// </summary>
		private readonly float[] visualAngles = new float[CellCount];

		/// <summary>
		/// End angle of each cell's latest rotation. It grows by 90 per click instead of wrapping,
		/// so every tween turns forward; e.g. 270 goes to 360 rather than back to 0.
		/// </summary>
		private readonly float[] targetAngles = new float[CellCount];

		/// <summary>
		/// Active cells in grid order; index i here is the puzzle index i used by all per-cell
		/// arrays.
		/// </summary>
		private readonly List<Button> preparedCells = new List<Button>();

		private TweenBase[] rotationTweens;

		/// <summary>
		/// The delegate instances are kept so the same objects can be passed to RemoveListener
		/// later.
		/// </summary>
		private UnityEngine.Events.UnityAction[] cellActions;

		private UnityEngine.Events.UnityAction nextAction;

		private UnityEngine.Events.UnityAction resetAction;

		/// <summary>
		/// Captured in PrepareGrid; the shake oscillates around this position and snaps back to it.
		/// </summary>
		private Vector3 gridStartPosition;

		/// <summary>
		/// An explicit texture takes precedence; otherwise the sprite's whole texture is returned,
		/// and GetSourceUvRect limits drawing to the sprite's region.
		/// </summary>
		private Texture SourceTexture
		{
			get
			{
				if (captchaTexture == null)
				{
					if (captchaSprite == null)
					{
						return null;
					}
					return captchaSprite.texture;
				}
				return captchaTexture;
			}
		}

		/// <summary>
		/// Showing needs an image and at least 36 matching cell buttons under the grid; any extra
		/// cells are deactivated in PrepareGrid.
		/// </summary>
		protected override bool CanShow => SourceTexture != null && ResolveImageGrid() != null && GetGridCells().Count() >= CellCount;

		private void OnValidate()
		{
			// Clamped so the grid is never zero-sized and tweens always have a positive duration.
			gridSize = new Vector2(Mathf.Max(1f, gridSize.x), Mathf.Max(1f, gridSize.y));
			rotationDuration = Mathf.Max(0.01f, rotationDuration);
			EnsureAcceptedRotationMasks();
		}

		protected override void OnShown()
		{
			ResolveReferences();
			// PrepareGrid must come before the later steps: it fills preparedCells and allocates
			// rotationTweens, which those steps read.
			PrepareGrid();
			RenderCells();
			ShuffleRotations();
			WireControls();
			RefreshHeader();
			ClearError();
		}

		protected override void OnHidden()
		{
			// Listeners are removed before preparedCells is cleared, because UnwireControls walks
			// that list to reach the buttons.
			UnwireControls();
			StopRotationTweens();
			preparedCells.Clear();
		}

		private void ResolveReferences()
		{
			// Only references not set in the inspector are looked up, by child object name.
			if (imageGrid == null)
			{
				imageGrid = this.FindComponent<RectTransform>("ImageGrid");
			}
			if (cellTemplate == null)
			{
				cellTemplate = this.FindComponent<Button>("Template[Cell]");
			}
			if (headingText == null)
			{
				headingText = this.FindComponent<TMP_Text>("HeadingText");
			}
			if (targetText == null)
			{
				targetText = this.FindComponent<TMP_Text>("TargetText");
			}
			if (counterText == null)
			{
				counterText = this.FindComponent<TMP_Text>("CaptchaProgress");
			}
			if (nextButton == null)
			{
				nextButton = this.FindComponent<Button>("NextButton");
			}
			if (resetButton == null)
			{
				resetButton = this.FindComponent<Button>("ResetButton");
			}
		}

		private void PrepareGrid()
		{
			preparedCells.Clear();
			RectTransform rectTransform = ResolveImageGrid();
			if (rectTransform == null)
			{
				return;
			}
			// Captured before any shake runs, so a later shake returns the grid to its resting
			// place.
			gridStartPosition = rectTransform.localPosition;
			ApplyGridSize(rectTransform);
			ApplyGridLayout(rectTransform);
			List<Button> list = GetGridCells().ToList();
			for (int i = 0; i < list.Count; i++)
			{
				Button button = list[i];
				if (button != null)
				{
					// Cells past the first 36 are hidden. Each kept cell starts unscaled and
					// unrotated until ShuffleRotations sets its angle.
					button.gameObject.SetActive(i < CellCount);
					button.transform.localScale = Vector3.one;
					button.transform.localEulerAngles = Vector3.zero;
					if (i < CellCount)
					{
						preparedCells.Add(button);
					}
				}
			}
			if (cellTemplate != null)
			{
				cellTemplate.gameObject.SetActive(false);
			}
			cells = preparedCells.ToArray();
			// A cell without a RawImage gives a null entry, which RenderCells skips.
			cellImages = preparedCells.Select((Button cell) => cell.GetComponent<RawImage>()).ToArray();
			rotationTweens = new TweenBase[preparedCells.Count];
		}

		private void RenderCells()
		{
			Texture sourceTexture = SourceTexture;
			Rect sourceUvRect = GetSourceUvRect();
			for (int i = 0; i < preparedCells.Count && i < CellCount; i++)
			{
				RawImage rawImage = i < cellImages.Length ? cellImages[i] : null;
				if (rawImage != null)
				{
					rawImage.texture = sourceTexture;
					// All cells share one texture; each shows a different one-sixth by one-sixth
					// window of it through its uvRect.
					rawImage.uvRect = GetCellUvRect(i, sourceUvRect);
					rawImage.color = Color.white;
					rawImage.raycastTarget = true;
				}
			}
		}

		private void ShuffleRotations()
		{
			bool anyUnsolved = false;
			for (int i = 0; i < CellCount; i++)
			{
				// The integer overload excludes the upper bound, giving 0 to 3 quarter turns.
				int step = UnityEngine.Random.Range(0, 4);
				rotationSteps[i] = step;
				visualAngles[i] = step * QuarterTurn;
				targetAngles[i] = visualAngles[i];
				SetCellAngle(i, visualAngles[i]);
				anyUnsolved |= !IsCellSolved(i);
			}
			// If the draw left every cell solved, one cell is forced into a wrong pose. The puzzle
			// then never starts finished, unless every mask accepts all four steps, in which case
			// nothing changes.
			if (anyUnsolved)
			{
				return;
			}
			// The first cell with any rejected step gets that step; e.g. with mask 1 it gets step
			// 1 and is drawn at 90 degrees.
			for (int j = 0; j < CellCount; j++)
			{
				if (TryFindUnsolvedStep(j, out var step))
				{
					rotationSteps[j] = step;
					visualAngles[j] = step * QuarterTurn;
					targetAngles[j] = visualAngles[j];
					SetCellAngle(j, visualAngles[j]);
					break;
				}
			}
		}

		private void RotateCell(int index)
		{
			// Clicks on indexes without a prepared cell are ignored.
			if (index < 0 || index >= preparedCells.Count || index >= CellCount)
			{
				return;
			}
			ClearError();
			// The logical step wraps from 3 to 0 while the target angle below keeps increasing.
			rotationSteps[index] = (rotationSteps[index] + 1) % 4;
			// from is the current drawn angle, so a click during a running tween continues from
			// the cell's present pose. The new target lies 90 beyond the previous target.
			float from = visualAngles[index];
			float to = targetAngles[index] += QuarterTurn;
			// The previous tween for this cell is stopped so two tweens never write its angle at
			// the same time.
			StopRotationTween(index);
			rotationTweens[index] = Tween.Value(from, to, delegate(float value)
			{
				SetCellAngle(index, value);
			}, rotationDuration, 0f, Tween.EaseOutBack, Tween.LoopType.None, null, delegate
			{
				OnRotationComplete(index);
			});
		}

		private void OnRotationComplete(int index)
		{
			if (index >= 0 && index < CellCount)
			{
				// Setting the target here means the next click's from value starts exactly at the
				// finished angle.
				visualAngles[index] = targetAngles[index];
				SetCellAngle(index, visualAngles[index]);
				// IsSolved reads rotationSteps, so when several tweens run at once the captcha can
				// complete while other cells are still turning.
				if (autoCompleteWhenSolved && IsSolved())
				{
					CompleteCaptcha();
				}
			}
		}

		private void Submit()
		{
			if (IsSolved())
			{
				CompleteCaptcha();
			}
			else
			{
				ShowError(wrongSelectionMessage);
				ShakeGrid();
			}
		}

		/// <summary>
		/// Tweens are stopped first so none keeps writing an old angle over the fresh shuffle.
		/// </summary>
		private void ResetPuzzle()
		{
			StopRotationTweens();
			ShuffleRotations();
			ClearError();
		}

		private void WireControls()
		{
			// Existing listeners are removed first so a repeated call does not attach every
			// handler twice.
			UnwireControls();
			cellActions = new UnityEngine.Events.UnityAction[preparedCells.Count];
			for (int i = 0; i < preparedCells.Count; i++)
			{
				// Copied per iteration so each delegate rotates its own cell rather than the loop
				// variable's final value.
				int index = i;
				cellActions[i] = delegate
				{
					RotateCell(index);
				};
				preparedCells[i].onClick.AddListener(cellActions[i]);
			}
			nextAction = Submit;
			if (nextButton != null)
			{
				nextButton.onClick.AddListener(nextAction);
			}
			resetAction = ResetPuzzle;
			if (resetButton != null)
			{
				resetButton.onClick.AddListener(resetAction);
			}
		}

		private void UnwireControls()
		{
			if (cellActions != null)
			{
				for (int i = 0; i < preparedCells.Count && i < cellActions.Length; i++)
				{
					if (preparedCells[i] != null && cellActions[i] != null)
					{
						preparedCells[i].onClick.RemoveListener(cellActions[i]);
					}
				}
			}
			if (nextButton != null && nextAction != null)
			{
				nextButton.onClick.RemoveListener(nextAction);
			}
			if (resetButton != null && resetAction != null)
			{
				resetButton.onClick.RemoveListener(resetAction);
			}
			// Cleared so a second call removes nothing and WireControls starts from scratch.
			cellActions = null;
			nextAction = null;
			resetAction = null;
		}

		private void RefreshHeader()
		{
			if (headingText != null)
			{
				headingText.text = heading;
			}
			if (targetText != null)
			{
				targetText.text = target;
			}
			if (counterText != null)
			{
				// The progress label always shows a fixed 1/1.
				counterText.text = "1/1";
			}
		}

		private bool IsSolved()
		{
			for (int i = 0; i < CellCount; i++)
			{
				if (!IsCellSolved(i))
				{
					return false;
				}
			}
			return true;
		}

		private bool IsCellSolved(int index)
		{
			int acceptedMask = GetAcceptedRotationMask(index);
			// Step n maps to bit n, e.g. step 2 tests value 4. The clamp keeps the shift inside
			// the four mask bits.
			int stepBit = 1 << Mathf.Clamp(rotationSteps[index], 0, 3);
			return (acceptedMask & stepBit) != 0;
		}

		/// <summary>
		/// Searches steps 1 to 3 for one the mask rejects and skips step 0. When steps 1–3 are all
		/// accepted, it reports false with step 0.
		/// </summary>
		private bool TryFindUnsolvedStep(int index, out int step)
		{
			int acceptedRotationMask = GetAcceptedRotationMask(index);
			step = 1;
			while (step < 4)
			{
				if ((acceptedRotationMask & (1 << step)) == 0)
				{
					return true;
				}
				step++;
			}
			step = 0;
			return false;
		}

		private int GetAcceptedRotationMask(int index)
		{
			// A missing or zero mask defaults to 1, so only the unrotated pose counts. A value
			// with only high bits, e.g. 16, also falls back to 1.
			if (acceptedRotationMasks == null || index < 0 || index >= acceptedRotationMasks.Length || acceptedRotationMasks[index] == 0)
			{
				return 1;
			}
			int lowBits = acceptedRotationMasks[index] & 0xF;
			if (lowBits != 0)
			{
				return lowBits;
			}
			return 1;
		}

		private void EnsureAcceptedRotationMasks()
		{
			// Array.Resize creates the array when it is null, pads new entries with zero, or drops
			// entries past 36. Zeros then become 1, and other values keep only their low four
			// bits.
			if (acceptedRotationMasks == null || acceptedRotationMasks.Length != CellCount)
			{
				Array.Resize(ref acceptedRotationMasks, CellCount);
			}
			for (int i = 0; i < acceptedRotationMasks.Length; i++)
			{
				if (acceptedRotationMasks[i] == 0)
				{
					acceptedRotationMasks[i] = 1;
				}
				else
				{
					acceptedRotationMasks[i] &= 0xF;
				}
			}
		}

		private void SetCellAngle(int index, float angle)
		{
			if (index >= 0 && index < preparedCells.Count && preparedCells[index] != null)
			{
				visualAngles[index] = angle;
				// The z angle is negated so that growing angles turn the cell clockwise on screen.
				preparedCells[index].transform.localEulerAngles = new Vector3(0f, 0f, -angle);
			}
		}

		private void ShakeGrid()
		{
			RectTransform rectTransform = ResolveImageGrid();
			if (rectTransform != null)
			{
				// Any shake still running on the grid, keyed by its instance id, is stopped first
				// so shakes do not stack.
				Tween.Stop(rectTransform.GetInstanceID());
				// An 8-unit horizontal shake lasting 0.18 s runs around the stored start position,
				// which is restored on completion.
				Tween.Shake(rectTransform, gridStartPosition, new Vector3(8f, 0f, 0f), 0.18f, 0f, Tween.LoopType.None, null, delegate
				{
					rectTransform.localPosition = gridStartPosition;
				});
			}
		}

		private void StopRotationTweens()
		{
			if (rotationTweens == null)
			{
				return;
			}
			for (int i = 0; i < rotationTweens.Length; i++)
			{
				StopRotationTween(i);
			}
		}

		private void StopRotationTween(int index)
		{
			if (rotationTweens != null && index >= 0 && index < rotationTweens.Length)
			{
				rotationTweens[index]?.Stop();
				rotationTweens[index] = null;
			}
		}

		private RectTransform ResolveImageGrid()
		{
			if (imageGrid == null)
			{
				imageGrid = this.FindComponent<RectTransform>("ImageGrid");
			}
			return imageGrid;
		}

		private IEnumerable<Button> GetGridCells()
		{
			RectTransform rectTransform = ResolveImageGrid();
			if (rectTransform == null)
			{
				return Enumerable.Empty<Button>();
			}
			// Only direct children whose name starts with the Cell prefix (any case) count. They
			// are ordered by the number after it, e.g. Cell2 before Cell10. Names without digits
			// sort last, keeping hierarchy order because the ordering is stable.
			return from button in rectTransform.GetComponentsInChildren<Button>(includeInactive: true)
				where button != null && button != cellTemplate && button.transform.parent == rectTransform && button.name.StartsWith(CellPrefix, StringComparison.OrdinalIgnoreCase)
				orderby GetCellNameIndex(button.name)
				select button;
		}

		private void ApplyGridSize(RectTransform grid)
		{
			// Centered anchors make sizeDelta the grid's actual size.
			grid.anchorMin = new Vector2(0.5f, 0.5f);
			grid.anchorMax = new Vector2(0.5f, 0.5f);
			grid.sizeDelta = gridSize;
		}

		private void ApplyGridLayout(RectTransform grid)
		{
			GridLayoutGroup layout = grid.GetComponent<GridLayoutGroup>();
			if (layout == null)
			{
				return;
			}
			Vector2 runtimeRectSize = GetRuntimeRectSize(grid);
			// Five gaps separate six columns or rows, so spacing is taken five times; e.g. 250
			// wide with no padding and spacing 2 leaves 240, giving 40-unit cells.
			float availableWidth = Mathf.Max(1f, runtimeRectSize.x - layout.padding.left - layout.padding.right - layout.spacing.x * 5f);
			float availableHeight = Mathf.Max(1f, runtimeRectSize.y - layout.padding.top - layout.padding.bottom - layout.spacing.y * 5f);
			// Cells stay square by using the smaller fit, floored to whole units.
			float cellSide = Mathf.Floor(Mathf.Min(availableWidth / Columns, availableHeight / Rows));
			layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			layout.constraintCount = Columns;
			layout.cellSize = new Vector2(cellSide, cellSide);
		}

		private Rect GetSourceUvRect()
		{
			// Full UVs are used for an explicit texture or when no sprite texture exists.
			// Otherwise the sprite's pixel rect is divided by the texture size; e.g. a 128×128
			// sprite at (256, 0) in a 512×512 texture gives (0.5, 0, 0.25, 0.25).
			if (captchaTexture != null || captchaSprite == null || captchaSprite.texture == null)
			{
				return new Rect(0f, 0f, 1f, 1f);
			}
			Texture2D texture = captchaSprite.texture;
			Rect textureRect = captchaSprite.textureRect;
			return new Rect(textureRect.x / texture.width, textureRect.y / texture.height, textureRect.width / texture.width, textureRect.height / texture.height);
		}

		private static Rect GetCellUvRect(int index, Rect sourceRect)
		{
			int row = index / Columns;
			int column = index % Columns;
			float width = sourceRect.width / Columns;
			float height = sourceRect.height / Rows;
			float x = sourceRect.x + column * width;
			// UV y grows upward, so row 0 is taken from the top. Index 7 is row 1, column 1, and
			// with full UVs gives x = 1/6 and y = 1 − 2/6 = 4/6.
			float y = sourceRect.y + sourceRect.height - (row + 1) * height;
			return new Rect(x, y, width, height);
		}

		private static Vector2 GetRuntimeRectSize(RectTransform rect)
		{
			// Before layout has run, the rect can be zero-sized. The size is then rebuilt from the
			// parent's size times the anchor span plus sizeDelta, or from sizeDelta alone when the
			// anchors coincide, as they do after ApplyGridSize.
			Vector2 result = rect.rect.size;
			if (result.x > 0f && result.y > 0f)
			{
				return result;
			}
			if (rect.parent is RectTransform rectTransform)
			{
				Vector2 size = rectTransform.rect.size;
				result = new Vector2((Mathf.Abs(rect.anchorMax.x - rect.anchorMin.x) > 0f) ? (size.x * Mathf.Abs(rect.anchorMax.x - rect.anchorMin.x) + rect.sizeDelta.x) : rect.sizeDelta.x, (Mathf.Abs(rect.anchorMax.y - rect.anchorMin.y) > 0f) ? (size.y * Mathf.Abs(rect.anchorMax.y - rect.anchorMin.y) + rect.sizeDelta.y) : rect.sizeDelta.y);
			}
			return new Vector2(Mathf.Max(1f, result.x), Mathf.Max(1f, result.y));
		}

		private static int GetCellNameIndex(string name)
		{
			// A name that is only the prefix, or has no digits right after it, returns
			// int.MaxValue; e.g. Cell12a yields 12.
			if (string.IsNullOrWhiteSpace(name) || name.Length <= CellPrefix.Length)
			{
				return int.MaxValue;
			}
			string s = new string(name.Skip(CellPrefix.Length).TakeWhile(char.IsDigit).ToArray());
			if (!int.TryParse(s, out var result))
			{
				return int.MaxValue;
			}
			return result;
		}
	}
}
