/*
 * Holds the site's list of posts and raises OnPostAdded or OnPostRemoved on each change, which is
 * how YSiteController keeps its views in step.
 */
using System;
using Core.Foundation;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Windows
{
    public class YSiteService : SingletonManaged<YSiteService>
    {
        [Serializable]
        public class Post
        {
            public string idUnique;
            public string MissionId;
            public string CaptchaId;
            public Sprite Avatar;
            public string UsernameDate;
            public string Message;
        }

        [SerializeField]
        private List<Post> Posts;
        public IReadOnlyList<Post> PostsList => Posts;

        public Action<Post> OnPostAdded;
        public Action<Post> OnPostRemoved;

        public Post GetPost(string idUnique)
        {
            // Linear search returning the first post with this id, or null if there is none.
            return Posts.Find(p => p.idUnique == idUnique);
        }
        public void AddPost(Post post)
        {
            // The post is appended as given; its id is not checked against the posts already in
            // the list.
            Posts.Add(post);
            OnPostAdded?.Invoke(post);
        }

        public void RemovePost(Post post)
        {
            // OnPostRemoved fires even when the post was not in the list.
            Posts.Remove(post);
            OnPostRemoved?.Invoke(post);
        }

        public void RemovePost(string idUnique)
        {
            var post = GetPost(idUnique);
            // An unknown id does nothing and raises no event.
            if (post != null)
                RemovePost(post);
        }
    }
}
