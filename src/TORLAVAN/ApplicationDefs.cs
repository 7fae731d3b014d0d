/*
 * Shared file names, folder paths and timing constants, plus app secrets that are read from a
 * Resources text asset and decrypted on first access.
 */
using TORLAVAN.Security.Cryptography;
using UnityEngine;

namespace TORLAVAN
{
	public static class ApplicationDefs
	{
		public const string AssetBundleInfoFileName = "bundleInfo.txt";

		public const string kAssetDownloadHistory = "assetHistory.txt";

		public const string kAssetStoreFolder = "Assets/";

		public const string kDataStoreFolder = "Data/";

		public const string kDataStoreTempFolder = "Data_Temp/";

		public const string kDataCacheFolder = "Cache/";

		public const string kAssetBundlesOutputPath = "AssetBundles/";

		public const float kRequestTimeout = 10f;

		public const float kPlaytimeInterval = 60f;

		public const float kPlaytimeTimeout = 300f;

		public const string KEY_HARDLOCK_POINT = "keyHardlockPoint";

		public const string SecretFileName = "secrets";

		/// <summary>
		/// Points at the same Resources file that AppSecrets loads by the name "secrets", with a
		/// ".txt" extension under the project's data path.
		/// </summary>
		public static readonly string SecretFilePath = Application.dataPath + "/Resources/" + "secrets" + ".txt";

		private static AppSecretsVO _appSecretsVo = null;

		public static AppSecretsVO AppSecrets
		{
			get
			{
				// The decrypted value is cached, so loading, decryption and JSON parsing run only
				// on the first access.
				if (_appSecretsVo != null)
				{
					return _appSecretsVo;
				}
				// Loads the "secrets" TextAsset, decrypts its text with TripleDESEncryption, then
				// parses the resulting JSON into AppSecretsVO.
				_appSecretsVo = JsonUtility.FromJson<AppSecretsVO>(TripleDESEncryption.Decrypt(Resources.Load<TextAsset>("secrets").text));
				return _appSecretsVo;
			}
		}
	}
}
