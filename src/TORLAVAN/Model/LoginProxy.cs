/*
 * Holds whether the user says they are a teacher; the flag is stored as given and not checked
 * here.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data;
using TORLAVAN.Model.Data.Content;
using UnityEngine;

namespace TORLAVAN.Model
{
	public class LoginProxy : AbstractProxy
	{
		public static LoginProxy instance => GetOrCreateProxy<LoginProxy>();

		public bool UserClaimsHeIsATeacher { get; private set; }

		public void SetUserSaysHeIsATeacher(bool teacher) {
			UserClaimsHeIsATeacher = teacher;
		}
	}
}
