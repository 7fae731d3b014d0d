/*
 * Shows the browser's rendered page as a sprite. Each time the browser texture is resized, the
 * render camera's viewport is inset by the pixel margins, and the sprite and its collider are
 * rebuilt to fill that viewport. Start raises a static event, caches the required SpriteRenderer
 * and BoxCollider, and hooks the resize handler before the browser's Awake runs.
 */
using UnityEngine;
using ZenFulcrum.v3.EmbeddedBrowser;

namespace TORLAVAN.RCF
{
	[RequireComponent(typeof(SpriteRenderer))]
	[RequireComponent(typeof(BoxCollider))]
	public class BrowserSprite : Browser
	{
		public delegate void ZFBrowserStartHandler();
		public static event ZFBrowserStartHandler ZFBrowserStartEvent;

		public Camera renderCamera;

		public int marginLeft { get; set; }
		public int marginRight { get; set; }
		public int marginTop { get; set; }
		public int marginBottom { get; set; }
		SpriteRenderer spriteRenderer;
		BoxCollider spriteCollider;
		protected void Start()
		{
			ZFBrowserStartEvent?.Invoke();

			spriteRenderer = GetComponent<SpriteRenderer>();
			spriteCollider = GetComponent<BoxCollider>();
			afterResize += HandleTextureResize;

			Awake();
		}

		private void HandleTextureResize(Texture2D texture)
		{
			Debug.Log("HandleTextureResize" + (texture != null) + " " + (renderCamera != null));
			if (texture != null && renderCamera != null)
			{
				// Pixel margins become a normalized viewport; e.g. a 1000-pixel-wide screen with
				// 100 left and 100 right gives x 0.1 and width 0.8.
				float x = (float)marginLeft / Screen.width;
				float y = (float)marginBottom / Screen.height;
				float width = (float)(Screen.width - marginLeft - marginRight) / Screen.width;
				float height = (float)(Screen.height - marginTop - marginBottom) / Screen.height;
				renderCamera.rect = new Rect(x, y, width, height);


				var rect = new Rect(0, 0, texture.width, texture.height);

				Debug.Log("Texture: " + texture.width + " " + texture.height); 

				// With texture.width pixels per unit the sprite is one unit wide, and this
				// half-height makes the camera view exactly one unit wide, so the page fills it.
				renderCamera.orthographicSize = 0.5f / renderCamera.aspect; 

				spriteRenderer.sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), texture.width);

				spriteCollider.size = new Vector3(spriteRenderer.bounds.size.x, spriteRenderer.bounds.size.y, 0);
				(UIHandler as PointerUIMesh).viewCamera = renderCamera;
			}
		}

		static Rect GetCameraWorldRect(Camera cam, float z)
		{
			Vector3 topRight = cam.ViewportToWorldPoint(new Vector3(1f, 1f, z));
			Vector3 bottomRight = cam.ViewportToWorldPoint(new Vector3(0f, 0f, z));
			return Rect.MinMaxRect(bottomRight.x, bottomRight.y, topRight.x, topRight.y);
		}
	}
}
