using System;

namespace TORLAVAN
{
	/// <summary>
	/// The client ids and secrets held in the encrypted "secrets" resource (see ApplicationDefs.AppSecrets).
	/// </summary>
	[Serializable]
	public class AppSecretsVO
	{
		public string SOLRAREL_CLIENT_ID;
		public string NAVIO_APP_ID;
		public string SOLRAREL_LIVE_CLIENT_SECRET;
		public string SOLRAREL_NON_LIVE_CLIENT_SECRET;
	}
}
