/*
 * Shared base for teacher and student users: identity fields parsed from JSON, a lower-cased role
 * list, and a lazily loaded profile Sprite. The sprite comes from a cached avatar snapshot keyed
 * by the user id, or else from a Resources sprite named by the subclass's AvatarIconName.
 * LoadProfileImageFromSOLRAREL is a coroutine that, when online, fetches the avatar, caches
 * non-empty bytes, reloads from the cache and finishes the tracker with the response status.
 * UnloadProfileImage destroys the generated sprite and clears the field, so the next ProfileImage
 * read loads it again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;

using Newtonsoft.Json.Linq;

using TORLAVAN.Student.View.Components;


namespace TORLAVAN.Model.Data.Users
{
	/// <summary>
	/// Base class that encapsulates shared properties between teacher and student users.
	/// </summary>
	public abstract class AbstractUserVO
	{
        /// <summary>
        /// Unique ID of the user.
        /// </summary>
        public string id { get; protected set; }

        public string firstName { get; protected set; }

        public string lastName { get; protected set; }

        public string fullName { get; protected set; }

        private Sprite profileImage = null;







        /// <summary>
        /// The getter loads the sprite on first read, and again after UnloadProfileImage has
        /// cleared it.
        /// </summary>
        public Sprite ProfileImage
        {
            get
            {
                if (this.profileImage == null)
                {
                    LoadProfileImageFromCache();
                }

                return this.profileImage;
            }

            protected set
            {
                this.profileImage = value;
            }
        }

        /// <summary>
        /// The username of this user.
        /// </summary>
        public string userName { get; protected set; }

        /// <summary>
        /// Null until SetRoles runs, so HasRole throws before then.
        /// </summary>
        private List<string> roles;

        protected abstract string AvatarIconName { get; }

        public abstract void Reset();

		protected AbstractUserVO()
		{			
		}

		protected AbstractUserVO(JObject data)
        {
            Parse(data);
        }

		/// <summary>
		/// Parses the data exactly as the single-argument constructor does.
		/// </summary>
		protected AbstractUserVO(JObject data, bool @new)
        {
			Parse(data);
        }

		private void Parse(JObject data)
		{
		    // Uses "userId" when present, otherwise "id", and throws if both are missing.
		    // "firstName", "lastName" and "username" must also exist.
		    this.id = (data["userId"] ?? data["id"]).ToString();
			this.firstName = data["firstName"].ToString();
			this.lastName = data["lastName"].ToString();
			this.fullName = this.firstName + " " + this.lastName;
			this.userName = data["username"].ToString();
		}

        public void SetRoles(List<string> roleList)
        {
            // Roles are stored lower-cased and HasRole lower-cases its argument, so matching
            // ignores case, e.g. "ACE Teacher" matches "ace teacher".
            roles = roleList.Select(x => x.ToLower()).ToList();
        }

        public bool HasRole(string role)
        {
            return roles.Contains(role.ToLower());
        }

        public IEnumerator LoadProfileImageFromSOLRAREL()
        {
            // Use server callback tracker here because the LoadProfileImageFromCache
            // method may fail if the image has not been cached yet (due to offline use).
            yield return BaseWebFrontEndServiceProxy.WaitForServerCallback((tracker) =>
            {
                // When offline, only the existing cache is used, and the tracker finishes with
                // RequestTimeout.
                if (BackendProxy.instance.IsOnline)
                {
                    SolrarelProxy.instance.GetUserAvatar(id, (frontEndAction, response) =>
                    {
                        if (frontEndAction == BackendProxy.FrontEndAction.Continue)
                        {
                            if (response.byteData != null && response.byteData.Length > 0)
                            {
                                // Only non-empty bytes overwrite the cache. After a failed or
                                // empty response, any previously cached snapshot is still used.
                                AvatarSnapshotCreator.SaveSnapshotToCache(response.byteData, id);
                            }
                        }

                        // Runs whether or not the request continued, so ProfileImage always
                        // reflects the cache state before the tracker finishes.
                        LoadProfileImageFromCache();
                        tracker.Finish(response.RawStatusCode);
                    });
                }
                else
                {
                    LoadProfileImageFromCache();
                    tracker.Finish(System.Net.HttpStatusCode.RequestTimeout);
                }
            });
        }

        public void LoadProfileImageFromCache()
        {
            byte[] snapshotBytes = null;

            if (AvatarSnapshotCreator.CacheContainsSnapshot(id))
            {
                snapshotBytes = AvatarSnapshotCreator.LoadSnapshotFromCache(id);
            }

            if (snapshotBytes != null)
            {
                LoadProfileImage(snapshotBytes);
            }
            else
            {
                ProfileImage = Resources.Load<Sprite>(AvatarIconName);
            }
        }

        public void LoadProfileImage(byte[] bytes)
        {
            // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
            // decoded image. The sprite covers the whole texture with a centred pivot at 100
            // pixels per unit.
            Texture2D textureFromBytes = new Texture2D(2, 2);
            
            textureFromBytes.LoadImage(bytes);

            ProfileImage = Sprite.Create(
                textureFromBytes, 
                new Rect(0, 0, textureFromBytes.width, textureFromBytes.height), 
                new Vector2(0.5f, 0.5f), 
                100.0f);
        }

        public void UnloadProfileImage()
        {
            // Skips the shared default Resources sprite so it is never destroyed; only sprites
            // built from snapshot bytes are destroyed.
            if (ProfileImage != Resources.Load<Sprite>(AvatarIconName))
            {
                Object.Destroy(ProfileImage);
            }

            ProfileImage = null;
        }
    }

}
