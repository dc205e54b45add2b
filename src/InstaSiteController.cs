/*
 * Shows the photos from InstaSiteService as buttons on a browser site, opens one photo in a shared
 * detail panel, and deletes it through the service. The service's add and remove events keep the
 * buttons in sync: a deletion goes to the service, whose OnPhotoRemoved event destroys the button.
 * Deleting a photo with a CaptchaId may first require a captcha, after a set number of deletions
 * or when forced by the static flag. The photo waiting on a captcha is saved in the tab state, so
 * a later Bind can show that captcha again.
 */
using System.Collections.Generic;
using Core.Lifecycle;
using Game.Windows;
using UnityEngine;
using UnityEngine.UI;

public class InstaSiteController : ManagedBehaviour, Game.Windows.IBrowserSiteController
{
    private const string CaptchaPhotoKey = "insta.captcha.photo";

    /// <summary>
    /// One button per photo Id. AddPhoto and OnPhotoRemoved keep it in step with the service.
    /// </summary>
    private readonly Dictionary<string, Button> viewPhotos = new Dictionary<string, Button>();

    [SerializeField] private Button prefabPhotoTemplate;
    [SerializeField] private GameObject panelOpenPhoto;
    [SerializeField] private RectTransform ContainerForPhoto;
    /// <summary>
    /// A negative value turns off the count-based captcha. With 0, every removal of a
    /// captcha-tagged photo asks for a captcha. With 2, the third removal does.
    /// </summary>
    [SerializeField] private int deletedPhotosBeforeCaptcha = -1;

    private Game.Windows.BrowserSiteContext context;
    private InstaSiteService.Photo pendingPhotoForCaptcha;
    private int deletedPhotosSinceCaptcha;
    /// <summary>
    /// Static, so it is shared by every instance. Only a solved captcha clears it.
    /// </summary>
    private static bool forceCaptchaOnNextRemove;

    public static void RequireCaptchaOnNextRemove()
    {
        forceCaptchaOnNextRemove = true;
    }

    /// <summary>
    /// Must run before any removal, because captcha checks read context. AddPhoto skips known Ids,
    /// so photos also added by events are not duplicated.
    /// </summary>
    public void Bind(Game.Windows.BrowserSiteContext siteContext)
    {
        context = siteContext;
        AddPhotos();
        RestoreCaptchaIfNeeded();
    }

    protected override void Ready()
    {
        InstaSiteService.I.OnPhotoAdded += OnPhotoAdded;
        InstaSiteService.I.OnPhotoRemoved += OnPhotoRemoved;
    }

    private void OnDestroy()
    {
        if (InstaSiteService.I != null)
        {
            InstaSiteService.I.OnPhotoAdded -= OnPhotoAdded;
            InstaSiteService.I.OnPhotoRemoved -= OnPhotoRemoved;
        }
    }

    private void OnPhotoAdded(InstaSiteService.Photo photo)
    {
        AddPhoto(photo);
    }

    private void OnPhotoRemoved(InstaSiteService.Photo photo)
    {
        if (!viewPhotos.TryGetValue(photo.Id, out Button btn))
            return;

        // The sound plays only for photos that had a button here.
        AudioManager.I.Play("Delete");

        Destroy(btn.gameObject);
        viewPhotos.Remove(photo.Id);
    }

    private void AddPhotos()
    {
        foreach (InstaSiteService.Photo photo in InstaSiteService.I.Photos)
            AddPhoto(photo);
    }

    private void AddPhoto(InstaSiteService.Photo photo)
    {
        if (viewPhotos.ContainsKey(photo.Id))
            return;

        Button btn = Instantiate(prefabPhotoTemplate, ContainerForPhoto);
        // Activated explicitly, so an inactive template still yields visible buttons.
        btn.gameObject.SetActive(true);
        btn.GetComponent<Image>().sprite = photo.Image;
        btn.onClick.AddListener(() => OpenPhoto(photo));
        viewPhotos.Add(photo.Id, btn);
    }

    private void OpenPhoto(InstaSiteService.Photo photo)
    {
        if (photo == null) return;

        panelOpenPhoto.SetActive(true);

        UiScope ui = panelOpenPhoto.GetComponent<UiScope>();
        ui.Image("Image").sprite = photo.Image;
        ui.Text("Message").text = photo.Message;

        Button btnRemove = ui.Button("ButtonRemove");
        if (btnRemove != null)
        {
            // The panel is shared by all photos. Without clearing, its remove button would delete
            // every photo opened before.
            btnRemove.onClick.RemoveAllListeners();
            btnRemove.onClick.AddListener(() => PreRemovePhoto(photo));
        }
    }

    private void PreRemovePhoto(InstaSiteService.Photo photo)
    {
        if (photo == null)
            return;

        // When a captcha is needed, the panel stays open, and removal waits for OnCaptchaSolved.
        if (ShouldRequireCaptcha(photo))
        {
            ShowCaptcha(photo);
            return;
        }

        RemovePhoto(photo);
        panelOpenPhoto.SetActive(false);
    }

    private void RemovePhoto(InstaSiteService.Photo photo)
    {
        InstaSiteService.I.RemovePhoto(photo);
        deletedPhotosSinceCaptcha++;
    }

    private bool ShouldRequireCaptcha(InstaSiteService.Photo photo)
    {
        // Photos without a CaptchaId never need a captcha, and the context must also know the id.
        if (photo == null || string.IsNullOrWhiteSpace(photo.CaptchaId))
            return false;

        bool thresholdReached =
            forceCaptchaOnNextRemove ||
            (deletedPhotosBeforeCaptcha >= 0 && deletedPhotosSinceCaptcha >= deletedPhotosBeforeCaptcha);

        if (!thresholdReached)
            return false;

        return context.HasCaptchaId(photo.CaptchaId);
    }

    private void ShowCaptcha(InstaSiteService.Photo photo)
    {
        if (!ShowCaptcha(photo, true))
        {
            // If the captcha can't be shown, the photo is deleted directly rather than left stuck.
            RemovePhoto(photo);
            panelOpenPhoto.SetActive(false);
        }
    }

    private bool ShowCaptcha(InstaSiteService.Photo photo, bool saveState)
    {
        if (photo == null || string.IsNullOrWhiteSpace(photo.CaptchaId))
            return false;

        if (!context.ShowCaptcha(photo.CaptchaId, OnCaptchaSolved, CancelCaptcha))
            return false;

        // Set only after the context accepts the captcha, so a refused captcha leaves no pending
        // state.
        pendingPhotoForCaptcha = photo;

        // Restoring passes false, since the tab state already holds the id.
        if (saveState)
            SaveCaptchaState(photo.Id);

        return true;
    }

    private void RestoreCaptchaIfNeeded()
    {
        if (context.Tab == null) return;
        if (!context.Tab.State.TryGetValue(CaptchaPhotoKey, out string photoId))
            return;

        InstaSiteService.Photo photo = InstaSiteService.I.GetPhoto(photoId);
        // Stale state is cleared when the photo is gone or the captcha can no longer be shown.
        if (photo == null)
        {
            ClearCaptchaState();
            return;
        }

        if (!ShowCaptcha(photo, false))
            ClearCaptchaState();
    }

    private void OnCaptchaSolved()
    {
        InstaSiteService.Photo photo = pendingPhotoForCaptcha;
        pendingPhotoForCaptcha = null;

        ClearCaptchaState();

        // The photo may have been removed meanwhile, so it is removed only if the service still
        // has it. This path skips RemovePhoto, and the counter is reset below.
        if (photo != null && InstaSiteService.I.GetPhoto(photo.Id) != null)
            InstaSiteService.I.RemovePhoto(photo);

        deletedPhotosSinceCaptcha = 0;
        forceCaptchaOnNextRemove = false;
        panelOpenPhoto.SetActive(false);
    }

    /// <summary>
    /// The photo stays and the counter is not reset, so the next removal of a captcha-tagged photo
    /// asks again.
    /// </summary>
    private void CancelCaptcha()
    {
        pendingPhotoForCaptcha = null;
        ClearCaptchaState();
    }

    private void SaveCaptchaState(string photoId)
    {
        if (context.Tab == null || string.IsNullOrEmpty(photoId))
            return;

        context.Tab.State[CaptchaPhotoKey] = photoId;
    }

    private void ClearCaptchaState()
    {
        // Without a tab, context.ClearCaptcha is skipped too.
        if (context.Tab == null)
            return;

        context.Tab.State.Remove(CaptchaPhotoKey);
        context.ClearCaptcha();
    }
}
