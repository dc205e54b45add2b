/*
 * Holds the serialized photo list, finds a photo by Id, and raises an event after each add or
 * remove so views can update.
 */
using System;
using System.Collections.Generic;
using Core.Foundation;
using UnityEngine;


public class InstaSiteService : SingletonManaged<InstaSiteService>
{
    [Serializable]
    public class Photo
    {
        public string Id;
        public string MissionId;
        public string CaptchaId;
        public Sprite Image;
        public string Message;
    }

    [SerializeField] private List<Photo> photos;

    public IReadOnlyList<Photo> Photos => photos;

    public Photo GetPhoto(string id)
    {
        // Returns the first photo with a matching Id, or null when none matches.
        return photos.Find(p => p.Id == id);
    }

    public void AddPhoto(Photo photo)
    {
        photos.Add(photo);
        OnPhotoAdded?.Invoke(photo);
    }

    public void RemovePhoto(Photo photo)
    {
        // The event fires whether or not the photo was in the list.
        photos.Remove(photo);
        OnPhotoRemoved?.Invoke(photo);
    }

    public Action<Photo> OnPhotoAdded;
    public Action<Photo> OnPhotoRemoved;
}
