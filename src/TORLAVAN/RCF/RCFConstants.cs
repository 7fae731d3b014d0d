/*
 * Collects the names, file names and folder names used by the RCF code, and builds full paths from
 * them. Cache paths sit under the application's cache folder plus "rcf", and content paths under
 * its content folder plus "rcf". Both read ApplicationProxy.instance on every access, so that
 * proxy must exist first.
 */
using System.IO;
using TORLAVAN.Model;
using UnityEngine;

namespace TORLAVAN.RCF
{
  public static class RCFConstants
  {
    public const string RCF_SCENE = "SceneActivityRCFSet";
    public const string RCF_MANIFEST_TEACHER = "manifest_teacher.json";
    public const string RCF_MANIFEST_STUDENT = "manifest_student.json";
    public const string RCF_MANIFEST = "manifest.json";
    public const string RCF_OVERRIDE = "override.json";
    public const string RCF_SUB_PATH = "rcf";
    public const string RCF_PLAYER_FILE = "RCFPlayer.zip";
    public const string RCF_ZIPFILE_FOLDER = "Compressed";
    public const string RCF_META_FOLDER = "Meta";
    public const string STUDENT_FOLDER = "Student";
    public const string RCF_PACKAGES = "ContentPackages";
    public const string ROOTPATH = "rootPath";

    public static PlatformType Platform
    {
      // Fixed to Desktop whatever the machine; no check is made.
      get { return PlatformType.Desktop; }
    }
    
    public static string CacheDataPath => Path.Combine(ApplicationProxy.instance.CacheDataPath, RCFConstants.RCF_SUB_PATH);
    public static string ContentPath => Path.Combine(ApplicationProxy.instance.ContentDataPath, RCFConstants.RCF_SUB_PATH);
    /// <summary>
    /// Compressed, Meta and Student all sit inside the cache path, e.g.
    /// &lt;cache&gt;/rcf/Compressed.
    /// </summary>
    public static string CompressedPath => Path.Combine(CacheDataPath, RCF_ZIPFILE_FOLDER);
    public static string MetaPath => Path.Combine(CacheDataPath, RCF_META_FOLDER);
    public static string StudentPath => Path.Combine(CacheDataPath, STUDENT_FOLDER);

    public static string CurrentRCFManifest => RCF_MANIFEST;
  }
}
