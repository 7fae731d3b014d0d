/*
 * Loads content groups through ContentGroupLoader coroutines in two separate slots, app content
 * and active content, each holding its content, loader and coroutine handle. Starting a load in a
 * slot first stops that slot's running coroutine and unloads its old loader, so each slot keeps
 * one loader at a time. Unload always clears the active slot and the app slot only when asked,
 * calling Resources.UnloadUnusedAssets after each.
 */
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Services;
using System;
using UnityEngine;

namespace TORLAVAN.Model
{
	public class ContentLoadProxy : AbstractProxy
	{
		public static ContentLoadProxy instance => GetOrCreateProxy<ContentLoadProxy>();

		public IContentGroup appContent { get; private set; }
		public IContentGroup activeContent { get; private set; }
		public ContentGroupLoader activeLoader { get; private set; }
		public ContentGroupLoader appContentLoader { get; private set; }

		/// <summary>
		/// The current loader is reused only for the same content with no error, so a failed load
		/// is retried. App content keeps its own loading routine handle, so an active-content
		/// load still in progress is left running.
		/// </summary>
		public ContentGroupLoader LoadAppContent(IContentGroup content, Action onError)
		{
			if (content == appContent && string.IsNullOrEmpty(appContentLoader.error))
			{
				return appContentLoader;
			}

			if (_appContentLoadingRoutine != null)
			{
				StopCoroutine(_appContentLoadingRoutine);
				_appContentLoadingRoutine = null;
			}

			if (appContentLoader != null)
			{
				Debug.LogFormat("[ContentLoadProxy] Unloading: {0}", appContentLoader.content);
				appContentLoader.Unload();
				appContentLoader = null;
			}

			Debug.LogFormat("[ContentLoadProxy] Loading App Content: {0}", content);
			appContent = content;
			appContentLoader = new ContentGroupLoader(content);
			_appContentLoadingRoutine = StartCoroutine(appContentLoader.Load(onError));
			return appContentLoader;
		}

		/// <summary>
		/// Kept so StopCoroutine can abort a load still in progress when its slot is replaced or
		/// unloaded.
		/// </summary>
		private Coroutine _currentLoadingRoutine;
		private Coroutine _appContentLoadingRoutine;

		/// <summary>
		/// Returns the current loader for the same content unless forceReload is set or that loader
		/// reported an error.
		/// </summary>
		public ContentGroupLoader Load(IContentGroup content, Action onError, bool forceReload = false)
		{
			if (content == activeContent && !forceReload && string.IsNullOrEmpty(activeLoader.error))
			{
				return activeLoader;
			}

			// Checked before Unload, so a null request leaves the current content loaded.
			if (content == null)
			{
				throw new UnityException("'content' cannot be null");
			}

			// Clears only the active slot; app content stays loaded.
			Unload();
			activeContent = content;
			Debug.LogFormat("[ContentLoadProxy] Loading: {0}", activeContent);
			activeLoader = new ContentGroupLoader(content);
			_currentLoadingRoutine = StartCoroutine(activeLoader.Load(onError));
			return activeLoader;
		}

		public void Unload(bool unloadAppContent = false)
		{
			if (_currentLoadingRoutine != null)
			{
				StopCoroutine(_currentLoadingRoutine);
				_currentLoadingRoutine = null;
			}

			if (activeLoader != null)
			{
				Debug.LogFormat("[ContentLoadProxy] Unloading: {0}", activeContent);
				activeLoader.Unload();
				// Called after the loader releases its content, so Unity can free assets nothing
				// references any more.
				Resources.UnloadUnusedAssets();
				activeLoader = null;
				activeContent = null;
			}

			if (unloadAppContent && appContentLoader != null)
			{
				Debug.LogFormat("[ContentLoadProxy] Unloading: {0}", appContent);
				if (_appContentLoadingRoutine != null)
				{
					StopCoroutine(_appContentLoadingRoutine);
					_appContentLoadingRoutine = null;
				}
				appContentLoader.Unload();
				Resources.UnloadUnusedAssets();
				appContentLoader = null;
				appContent = null;
			}
		}
	}
}
