/*
 * Content entry that counts as relevant on desktop unless its tag mentions "mobile" in any letter
 * case; everything else comes from RCFContent.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using static TORLAVAN.Model.Data.BackendRequest;
using System;
using System.Linq;
using UnityEngine;

namespace TORLAVAN.RCF
{
    public class DesktopContent : RCFContent
    {
        public override bool IsRelevant { get { return !Tag.ToLower().Contains("mobile"); } }

        public DesktopContent(long fileSize, string path, string versionHash, string tag, string remoteRootPath, string localRootPath) :
            base(fileSize, path, versionHash, tag, remoteRootPath, localRootPath)
        {
        }
    }
}
