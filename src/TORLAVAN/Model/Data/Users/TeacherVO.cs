/*
 * Teacher user whose identity comes either from JSON through the base class or from plain values.
 * It always uses the teacher default avatar icon, and Reset does nothing.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TORLAVAN.Model.Data.Users
{

    /// <summary>
    /// VO for a Teacher
    /// </summary>
    public sealed class TeacherVO : AbstractUserVO
    {
        /// <summary>
        /// Gets the path to the small avatar icon in the Resources folder.
        /// </summary>
        protected override string AvatarIconName
        {
            get
            {
                return "teacherDefaultAvatarIcon";
            }
        }

        public TeacherVO(JObject data)
            : base(data)
        {            
        }

        public TeacherVO(JObject data, bool @new)
            : base(data, @new)
        {            
        }

        /// <summary>
        /// Roles stay null until SetRoles is called.
        /// </summary>
        public TeacherVO(string id, string firstName, string lastName, string userName)
            {
                this.id = id;
                this.firstName = firstName;
                this.lastName = lastName;
                this.fullName = firstName + " " + lastName;
                this.userName = userName;
            }

        public override void Reset()
        {
        }

        public static TeacherVO CreateTeacher(string id, string username)
        {
            // The username serves as both first name and user name with an empty last name, so
            // fullName is the username plus a trailing space. The single role is stored as "ace
            // teacher".
            TeacherVO newTeacher = new TeacherVO(id, username, "", username);
            newTeacher.SetRoles(new List<string>() { "ACE Teacher".ToLower() });

            return newTeacher;
        }
    }
}
