/*
 * Tracks which course brand the app runs as and turns that brand into a display name, resource
 * paths and a help link. The brand starts as Invalid. Reading CurrentCourse while it is still
 * Invalid calls ApplicationController.instance.Setup() and then returns whatever value is stored
 * after that call. Resource paths are prefixed with the enum name, so Course.Tiger with "logo"
 * loads "Tiger/logo".
 */
using UnityEngine;
using TORLAVAN.Model.Services;
using System.Collections.Generic;
using System;
using TORLAVAN;
using TORLAVAN.Model;
using TMPro;

public class BrandingService : AbstractProxy
{
	public enum Course
	{
		DebugTestBrand,
		Tiger,
		HighFive,
		GiveMeFive,
		GlobalStage,
		Invalid,
	}
	
	/// <summary>
	/// Stays Invalid until InitialiseCourse or the setup call triggered by the CurrentCourse getter
	/// assigns a real brand.
	/// </summary>
	private Course currentCourse;

    /// <summary>
    /// Invalid has no entry here, so reading CurrentCourseName while the course is still Invalid
    /// makes the dictionary indexer throw.
    /// </summary>
    private readonly Dictionary<Course, string> COURSE_NAMES = new Dictionary<Course, string>()
    {
        {Course.Tiger , "New Tiger"},
        {Course.HighFive , "New High Five!"},
        {Course.DebugTestBrand , "Test"},
        {Course.GiveMeFive, "Give Me Five!"},
        {Course.GlobalStage, "Global Stage"}
    };

	public static BrandingService instance 
	{
		get
		{
			return GetOrCreateProxy<BrandingService>();
		}
	}

	public BrandingService()
    {
		currentCourse = Course.Invalid;
	}

	public Course CurrentCourse 
	{
		get
		{
			if (this.currentCourse == Course.Invalid)
            {
				ApplicationController.instance.Setup();
			}
			return this.currentCourse;
		}
		private set
		{
			this.currentCourse = value;
        }
	}

    public string CurrentCourseName
    {
        get
        {
            return COURSE_NAMES[CurrentCourse];
        }
    }

	public void InitialiseCourse(string course)
    {
		try
        {
			// Enum.Parse is case-sensitive and also accepts numeric text: "2" becomes HighFive. A
			// null or unknown name throws and falls through to the catch, which picks Tiger. The
			// text "Invalid" parses successfully and leaves the course Invalid.
			this.CurrentCourse = (Course)System.Enum.Parse(typeof(Course), course);
		}
        catch
        {
			this.CurrentCourse = Course.Tiger;
			Debug.LogError("Could not find course '" + course + "', defaulting to Tiger");
		}
	}

	public T GetBrandingResource<T>(string resourceName) where T : UnityEngine.Object
    {
		// Reads CurrentCourse, so this can trigger application setup if no brand has been chosen
		// yet.
		return Resources.Load<T>(this.CurrentCourse.ToString() + "/" + resourceName);
	}
    
	public static Texture2D GetAppIcon(Course course)
    {
        return Resources.Load<Texture2D>(course.ToString() + "/AppIcon");
    }

    public static Sprite GetSplashLogo(Course course)
    {
        return Resources.Load<Sprite>(course.ToString() + "/logo");
    }

    public string GetHelpUrl()
    {
        // The localisation key is built from the enum name, e.g. "profileHelpLink_GlobalStage".
        return LocalisationController.instance.GetString("profileHelpLink_" + CurrentCourse.ToString());
    }
}
