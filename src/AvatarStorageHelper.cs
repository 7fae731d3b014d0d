/*
 * Saves a student's avatar string and guide choice as a two-line text file in the cache folder,
 * one file per student and subscription, and reads it back into the same student object. Both
 * methods build the file name the same way, so a load finds only what a store for the same pair
 * wrote.
 */
using TORLAVAN.Model;
using TORLAVAN.Model.Data.Content;
using TORLAVAN.Model.Data.Users;
using System.IO;
using UnityEngine;

//  Helper functions to store avatar asset and information on the device
public static class AvatarStorageHelper
{
  public const string AVATAR_STORAGE_PATH = "AvatarCache";

  /// <summary>
  /// Resolved once, when the class is first used, so ApplicationProxy.instance must be ready by
  /// then.
  /// </summary>
  private static string localPath = Path.Combine(ApplicationProxy.instance.CacheDataPath, AVATAR_STORAGE_PATH);

  public static void StorePlayerDataLocally(StudentVO student, SubscriptionVO subscription)
  {
    // The two ids are joined with no separator, e.g. id "12" and external id "ab" give "12ab.dat".
    string fileName = student.id + subscription.ExternalId + ".dat";
    string filePath = Path.Combine(localPath, fileName);

    // The line order (avatar, then guide as its integer value) is the order LoadPlayerDataLocally
    // reads back.
    FileSystemProxy.instance.WriteAllLines(filePath, new string[] { student.avatar, ( (int) student.guide).ToString()});
    Debug.Log("Saved avatar to: " + filePath);
  }

  public static bool LoadPlayerDataLocally(StudentVO student, SubscriptionVO subscription)
  {
    string fileName = student.id + subscription.ExternalId + ".dat";
    string filePath = Path.Combine(localPath, fileName);

    string[] data = FileSystemProxy.instance.ReadAllLines(filePath, FileSystemProxy.ErrorResponse.Ignore);
    if (data.Length > 0)
    {
      student.avatar = data[0];
      // Needs a second line, and int.Parse throws if that line is not a whole number.
      student.guide = (TORLAVAN.CharacterGuide)int.Parse(data[1]);
      return true;
    }

    // The student object is left unchanged.
    return false;
  }
}
