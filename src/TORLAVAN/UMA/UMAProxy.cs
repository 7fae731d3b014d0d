/*
 * This single proxy loads the UMA scene to get the generator, slot library and overlay library. It
 * turns a UMACharacterRecipe into a compact string and back, and uses such recipes to build new
 * avatars or update existing ones. Load starts a coroutine, and IsLoaded must be true before
 * Deserialize, ApplyRecipe or Generate is called, since they use the objects that coroutine finds.
 * Serialize writes JSON text with quotes as "_" and commas as "+". Deserialize swaps these back,
 * parses the text with Newtonsoft's JObject, and retries once after RepairDNA. ApplyRecipe and
 * Generate both call SyncSlots, which rebuilds the target slot list from the recipe.
 */
using Newtonsoft.Json.Linq;
using TORLAVAN.Model;
using TORLAVAN.UMA.Race;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UMA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace TORLAVAN.UMA
{
    public class UMAProxy : AbstractProxy {

	/// <summary>
	/// Deserialize turns every "_" and "+" in the whole string back into a quote or a comma, so no
	/// serialized value may contain either character.
	/// </summary>
	private const string SERIALISED_QUOTE = "_";
	private const string SERIALISED_COMMA = "+";
	/// <summary>
	/// The time is written in UTC in this format, and Deserialize reads it back with ParseExact in
	/// the same format.
	/// </summary>
	private const string DATE_TIME_FORMAT = "yyyyMMddHHmmss";

	/// <summary>
	/// Each access goes through GetOrCreateProxy.
	/// </summary>
	public static UMAProxy instance { get { return GetOrCreateProxy<UMAProxy>(); } }

	public bool IsLoaded { get; private set; }

	/// <summary>
	/// This flag lets only the first of several Load calls, made while the coroutine is running,
	/// start a new coroutine.
	/// </summary>
	private bool isLoading = false;

	private UMAGeneratorBase generator;
	private UMASlotLibrary slotLibrary;
	private UMAOverlayLibrary overlayLibrary;

	/// <summary>
	/// This returns before loading finishes, so callers have to wait until IsLoaded turns true.
	/// </summary>
	public void Load()
	{
		if (!IsLoaded && !isLoading)
		{
			StartCoroutine(LoadRoutineImpl());
		}
	}

	private IEnumerator LoadRoutineImpl()
	{
		isLoading = true;

		if (IsLoaded)
			yield break;

		// The additive mode keeps the scenes that are already open, and the scene is loaded only
		// if it is not already open.
		if (!SceneManager.GetSceneByName("SceneUMA").isLoaded)
		{
			SceneManager.LoadScene("SceneUMA", LoadSceneMode.Additive);
		}

		// LoadScene completes on a later frame, so two frames pass before GameObject.Find looks
		// for the scene's objects.
		yield return null;
		yield return null;

		// Each Find looks up an object by its exact name, and a missing object makes GetComponent
		// throw a null reference.
		generator = GameObject.Find("UMAGenerator").GetComponent<UMAGeneratorBase>();
		slotLibrary = GameObject.Find("UMASlots").GetComponent<UMASlotLibrary>();
		overlayLibrary = GameObject.Find("UMAOverlays").GetComponent<UMAOverlayLibrary>();

		IsLoaded = true;
		isLoading = false;
	}

	/// <summary>
	/// For example, a slot with one overlay is written as {_d_: &lt;slot hash&gt;+_c_:
	/// &lt;category&gt;+_e_: 1+_o_: [ {_usc_: 1+_d_: &lt;overlay hash&gt;}]}, and the slots are
	/// separated by "+".
	/// </summary>
	public string Serialize(UMACharacterRecipe recipe)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("{");
		sb.Append(SERIALISED_QUOTE + "time" + SERIALISED_QUOTE + ": " +
		          SERIALISED_QUOTE + DateTime.UtcNow.ToString(DATE_TIME_FORMAT) + SERIALISED_QUOTE  + SERIALISED_COMMA);

		// The skin colour is written as three integers, red, green and blue, and Deserialize reads
		// them back with byte.Parse and sets alpha to 255.
		sb.Append(SERIALISED_QUOTE + "sc" + SERIALISED_QUOTE + ": [" + recipe.skinColour.r.ToString() + SERIALISED_COMMA + recipe.skinColour.g.ToString() + SERIALISED_COMMA + recipe.skinColour.b.ToString() + "]" + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "ge" + SERIALISED_QUOTE + ": " + ((int)recipe.gender).ToString() + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "dna" + SERIALISED_QUOTE + ": {");
		// Invariant culture makes "." the decimal separator, so no comma inside a number can clash
		// with the JSON comma placeholder.
		sb.Append(SERIALISED_QUOTE + "d00" + SERIALISED_QUOTE + ": " + recipe.dnaShape.height.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d01" + SERIALISED_QUOTE + ": " + recipe.dnaShape.armLength.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d02" + SERIALISED_QUOTE + ": " + recipe.dnaShape.armWidth.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d03" + SERIALISED_QUOTE + ": " + recipe.dnaShape.handsSize.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d04" + SERIALISED_QUOTE + ": " + recipe.dnaShape.hipWidth.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d05" + SERIALISED_QUOTE + ": " + recipe.dnaShape.legLength.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d06" + SERIALISED_QUOTE + ": " + recipe.dnaShape.legWidth.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d07" + SERIALISED_QUOTE + ": " + recipe.dnaShape.feetSize.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d08" + SERIALISED_QUOTE + ": " + recipe.dnaShape.bodyLength.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d09" + SERIALISED_QUOTE + ": " + recipe.dnaShape.breastSize.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d10" + SERIALISED_QUOTE + ": " + recipe.dnaShape.chestSize.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d11" + SERIALISED_QUOTE + ": " + recipe.dnaShape.bellySize.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d12" + SERIALISED_QUOTE + ": " + recipe.dnaShape.headSize.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "d13" + SERIALISED_QUOTE + ": " + recipe.dnaShape.faceLength.ToString(CultureInfo.InvariantCulture) + SERIALISED_COMMA);
		// The last DNA entry has no separator after it, so the closing brace follows it directly.
		sb.Append(SERIALISED_QUOTE + "d14" + SERIALISED_QUOTE + ": " + recipe.dnaShape.JawSize.ToString(CultureInfo.InvariantCulture));
		sb.Append("}" + SERIALISED_COMMA);
		sb.Append(SERIALISED_QUOTE + "slots" + SERIALISED_QUOTE + ": [");

		int i, count;
		for (i = 0, count = recipe.slots.Length; i < count; i++)
		{
			UMACharacterSlot s = recipe.slots[i];
			sb.Append("{");
			// Slots and overlays are stored as name hashes, so Deserialize needs the loaded slot
			// and overlay libraries to turn them back into data.
			sb.Append(SERIALISED_QUOTE + "d" + SERIALISED_QUOTE + ": " + UMASkeleton.StringToHash(s.data.slotName).ToString() + SERIALISED_COMMA);
			sb.Append(SERIALISED_QUOTE + "c" + SERIALISED_QUOTE + ": " + ((int)s.itemCategory).ToString() + SERIALISED_COMMA);
			sb.Append(SERIALISED_QUOTE + "e" + SERIALISED_QUOTE + ": " + (s.enabled ? 1 : 0).ToString() + SERIALISED_COMMA);

			sb.Append(SERIALISED_QUOTE + "o" + SERIALISED_QUOTE + ": [ ");
			for (int j = 0, jj = s.overlays.Length; j < jj; j++)
			{
				UMACharacterOverlay o = s.overlays[j];
				sb.Append("{");
				sb.Append(SERIALISED_QUOTE + "usc" + SERIALISED_QUOTE + ": " + (o.useSkinColour ? 1 : 0).ToString() + SERIALISED_COMMA);
				sb.Append(SERIALISED_QUOTE + "d" + SERIALISED_QUOTE + ": " + UMASkeleton.StringToHash(o.overlay.overlayName).ToString());
				// A separator is written only between items, which leaves no trailing comma once
				// the placeholders are swapped back.
				sb.Append(j < jj - 1 ? "}" + SERIALISED_COMMA : "}");
			}
			sb.Append(i < count - 1 ? "]}" + SERIALISED_COMMA : "]}");
		}
		sb.Append("]}");


		return sb.ToString();
	}

	/// <summary>
	/// This discards the parsed timestamp.
	/// </summary>
	public UMACharacterRecipe Deserialize(string data)
	{
		DateTime utcTimestamp;
		return Deserialize(data, out utcTimestamp);
	}

	public UMACharacterRecipe Deserialize(string data, out DateTime utcTimestamp)
	{
		// Year 99 is returned for empty, unparsable or untimed data; a time value that is present
		// but fails to parse gives new DateTime() instead, so callers can tell the two cases
		// apart.
		utcTimestamp = new DateTime(99, 1, 1);

		if (string.IsNullOrEmpty(data))
		{
			Debug.LogWarning("[UMACharacterGenerator] Empty avatar data");
			return null;
		}

		// Restore the JSON commas and quotes from their serialised placeholders
		data = data.Replace(SERIALISED_COMMA, ",");
		data = data.Replace(SERIALISED_QUOTE, "\"");

		JObject avatarData = null;

		try
		{
			Debug.Log($"<color=yellow>Attempting to parse DNA data.</color>");
			avatarData = JObject.Parse(data);
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
			Debug.LogWarning($"<color=red>DNA data corrupt! Attempting to repair.</color>");
			// The repaired text is parsed only once more, and if that parse also fails, the method
			// returns null.
			data = RepairDNA(data);

			try
			{
				avatarData = JObject.Parse(data);
			}
			catch (Exception e2)
			{
				Debug.Log(e2.Message);
				return null;
			}
			finally
			{
				if (avatarData != null)
				{
					Debug.Log($"<color=lime>Successfully repaired DNA!</color>");
				}
			}
		}

		Debug.Log($"Got avatarData: {avatarData}");

		UMACharacterRecipe recipe = ScriptableObject.CreateInstance<UMACharacterRecipe>();
		recipe.recipeName = "CharacterAvatar";

		// Timestamp
		if (avatarData["time"] == null)
		{
			// Backwards compatibility to pre-time-formatted avatar data
			Debug.LogWarning("[UMACharacterGenerator] Old version of avatar data, does not support timestamps for offline syncing.");
		}
		else
		{
			try
			{
				utcTimestamp = DateTime.ParseExact(avatarData["time"].ToString(), DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to parse time! " + e);
				utcTimestamp = new DateTime();
			}
		}

		// Skin Colour
		List<JToken> skinColour = avatarData.SelectTokens("$.sc[*]").ToList();
		// This needs at least three colour entries, each from 0 to 255; otherwise indexing or
		// byte.Parse throws.
		recipe.skinColour = new Color32(byte.Parse(skinColour[0].ToString()), byte.Parse(skinColour[1].ToString()), byte.Parse(skinColour[2].ToString()), 255);
		recipe.gender = (CharacterGender)int.Parse(avatarData["ge"].ToString());

		// Dna
		JToken dna = avatarData["dna"];
		UMADnaStandard dnaShape = new UMADnaStandard();
		dnaShape.height = float.Parse(dna["d00"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.armLength = float.Parse(dna["d01"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.armWidth = float.Parse(dna["d02"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.handsSize = float.Parse(dna["d03"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.hipWidth = float.Parse(dna["d04"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.legLength = float.Parse(dna["d05"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.legWidth = float.Parse(dna["d06"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.feetSize = float.Parse(dna["d07"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.bodyLength = float.Parse(dna["d08"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.breastSize = float.Parse(dna["d09"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.chestSize = float.Parse(dna["d10"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.bellySize = float.Parse(dna["d11"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.headSize = float.Parse(dna["d12"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.faceLength = float.Parse(dna["d13"].ToString(), CultureInfo.InvariantCulture);
		dnaShape.JawSize = float.Parse(dna["d14"].ToString(), CultureInfo.InvariantCulture);

		recipe.dnaShape = dnaShape;

		// Slots
		List<JToken> slots = avatarData.SelectTokens("$.slots[*]").ToList();

		int i = 0;
		int slotCount = slots.Count;
		recipe.slots = new UMACharacterSlot[slotCount];
		for (; i < slotCount; i++)
		{
			JToken slot = slots[i];
			UMACharacterSlot s = new UMACharacterSlot();
			List<JToken> overlays = slot.SelectTokens("$.o[*]").ToList();

			int j = 0;
			int overlayCount = overlays.Count;
			// The slot library is null until Load has finished.
			s.data = slotLibrary.InstantiateSlot(int.Parse(slot["d"].ToString()));
			s.itemCategory = (UMAItemCategory)int.Parse(slot["c"].ToString());
			s.overlays = new UMACharacterOverlay[overlayCount];
			// The "e" key is optional, and a slot without it counts as enabled.
			s.enabled = slot["e"] != null ? int.Parse(slot["e"].ToString()) == 1 : true;

			for (; j < overlayCount; j++)
			{
				JToken overlay = overlays[j];

				UMACharacterOverlay o = new UMACharacterOverlay();
				o.useSkinColour = int.Parse(overlay["usc"].ToString()) == 1;
				// The overlay library throws UMAResourceNotFoundException when no overlay matches
				// the hash, so one unknown overlay fails the whole deserialize.
				o.overlay = overlayLibrary.InstantiateOverlay(int.Parse(overlay["d"].ToString()));

				s.overlays[j] = o;
			}
			recipe.slots[i] = s;
		}


		return recipe;
	}

	/// <summary>
	/// This updates an avatar that already exists. It rebuilds its slots from the recipe, applies
	/// the skin colour, and copies the DNA values into the avatar's existing UMADnaStandard. Shape
	/// is always marked dirty, and texture only when dirtyTexture is true.
	/// </summary>
	public void ApplyRecipe(UMAData data, UMACharacterRecipe recipe, bool dirtyTexture = false)
	{
		SyncSlots(recipe, data.umaRecipe);

		var umaRecipe = data.umaRecipe;

		// Set the skin colours for the slots
		for (int i = 0, count = recipe.slots.Length; i < count; i++)
		{
			// SyncSlots builds exactly one SlotData per recipe slot, in the same order, so index i
			// here matches slotDataList[i].
			if(recipe.slots[i] != null && recipe.slots[i].enabled)
			{
				for (int j = 0; j < recipe.slots[i].overlays.Length; j++)
				{
					if(recipe.slots[i].overlays[j].useSkinColour)
					{
						umaRecipe.slotDataList[i].SetOverlayColor(recipe.skinColour, recipe.slots[i].overlays[j].overlay.overlayName);
					}
				}
			}
		}

		// GetDna has to find a UMADnaStandard already on the recipe, such as the one Generate
		// adds.
		UMADnaStandard dnaShape = umaRecipe.GetDna<UMADnaStandard>();
		dnaShape.height = recipe.dnaShape.height;
		dnaShape.armLength = recipe.dnaShape.armLength;
		dnaShape.armWidth = recipe.dnaShape.armWidth;
		dnaShape.handsSize = recipe.dnaShape.handsSize;
		dnaShape.hipWidth = recipe.dnaShape.hipWidth;
		dnaShape.legLength = recipe.dnaShape.legLength;
		dnaShape.legWidth = recipe.dnaShape.legWidth;
		dnaShape.feetSize = recipe.dnaShape.feetSize;
		dnaShape.bodyLength = recipe.dnaShape.bodyLength;
		dnaShape.breastSize = recipe.dnaShape.breastSize;
		dnaShape.chestSize = recipe.dnaShape.chestSize;
		dnaShape.bellySize = recipe.dnaShape.bellySize;
		dnaShape.headSize = recipe.dnaShape.headSize;
		dnaShape.faceLength = recipe.dnaShape.faceLength;
		dnaShape.JawSize = recipe.dnaShape.JawSize;
		data.isShapeDirty = true;
		data.isTextureDirty = dirtyTexture;
		data.Dirty();

	}

	/// <summary>
	/// This reuses the given GameObject or creates "Character_" plus the recipe name, and adds a
	/// UMADynamicAvatar if none is present. It sets the race, slots and a new DNA block, then calls
	/// UpdateNewRace.
	/// </summary>
	public GameObject Generate(UMACharacterRecipe recipe, RaceData race, GameObject gameObject = null)
	{
		if(gameObject == null)
		{
			gameObject = new GameObject("Character_" + recipe.recipeName);
		}

		UMADynamicAvatar avatar = gameObject.GetComponent<UMADynamicAvatar>();
		if (avatar == null)
		{
			avatar = gameObject.AddComponent<UMADynamicAvatar>();
		}
		avatar.umaGenerator = generator;
		avatar.Initialize();

		UMAData data = avatar.umaData;
		data.umaGenerator = generator;

		UMAData.UMARecipe umaRecipe = data.umaRecipe;

		umaRecipe.SetRace(race);

		SyncSlots(recipe, umaRecipe);

		UMADnaStandard dnaShape = new UMADnaStandard();
		// The DNA object is added before its values are set; the fields below are written to that
		// same instance.
		umaRecipe.AddDna(dnaShape);
		dnaShape.height = recipe.dnaShape.height;
		dnaShape.armLength = recipe.dnaShape.armLength;
		dnaShape.armWidth = recipe.dnaShape.armWidth;
		dnaShape.handsSize = recipe.dnaShape.handsSize;
		dnaShape.hipWidth = recipe.dnaShape.hipWidth;
		dnaShape.legLength = recipe.dnaShape.legLength;
		dnaShape.legWidth = recipe.dnaShape.legWidth;
		dnaShape.feetSize = recipe.dnaShape.feetSize;
		dnaShape.bodyLength = recipe.dnaShape.bodyLength;
		dnaShape.breastSize = recipe.dnaShape.breastSize;
		dnaShape.chestSize = recipe.dnaShape.chestSize;
		dnaShape.bellySize = recipe.dnaShape.bellySize;
		dnaShape.headSize = recipe.dnaShape.headSize;
		dnaShape.faceLength = recipe.dnaShape.faceLength;
		dnaShape.JawSize = recipe.dnaShape.JawSize;
		avatar.UpdateNewRace();
		// The renderer starts hidden, so the caller must enable it to show the character.
		avatar.umaData.myRenderer.enabled = false;
		return gameObject;
	}



	/// <summary>
	/// The slave's slot list is replaced, not merged, with one SlotData for every master slot,
	/// disabled ones included. When any slot can hide hair, Hair-category slots are still added but
	/// get no overlays.
	/// </summary>
	private void SyncSlots(UMACharacterRecipe master, UMAData.UMARecipe slave)
	{
		List<SlotData> tempData = new List<SlotData>();
		var hideHairs = CanHideHairs(master.slots);
		for (int i = 0; i < master.slots.Length; i++)
		{
			// The slot is found by name; the string overload of InstantiateSlot is used here,
			// while Deserialize uses the hash.
			SlotData slotData = slotLibrary.InstantiateSlot(master.slots[i].data.slotName);
			
			for (var o = 0; o < master.slots[i].overlays.Length; o++)
			{
				if (!hideHairs || master.slots[i].itemCategory != UMAItemCategory.Hair)
				{
					slotData.AddOverlay(overlayLibrary.InstantiateOverlay(master.slots[i].overlays[o].overlay.overlayName));
					if (master.slots[i].overlays[o].useSkinColour)
					{
						slotData.SetOverlayColor(master.skinColour, master.slots[i].overlays[o].overlay.overlayName);
					}
				}
			}
			tempData.Add(slotData);
		}
		slave.slotDataList = tempData.ToArray();
	}

	/// <summary>
	/// This returns true as soon as any slot's data has canHideHairs set, and false for an empty
	/// array.
	/// </summary>
	private bool CanHideHairs(UMACharacterSlot[] slots)
	{
		foreach (var s in slots)
		{
			if (s.data.canHideHairs)
				return true;
		}

		return false;
	}

	/// <summary>
	/// This finds the first "dna" and takes the text from the next '{' up to the first '}' after
	/// it. Inside that span, each "," sequence (quote, comma, quote) becomes '.'; for example,
	/// "d00": 1","5 becomes "d00": 1.5.
	/// </summary>
	private string RepairDNA(string data)
	{
		string searchStr = "dna";

		int index = data.IndexOf(searchStr);
		if (index != -1)
		{
			string value = data.Substring(index, data.Length - index);

			int openBraceIndex = value.IndexOf('{');
			int closeBraceIndex = value.IndexOf('}');

			// If no brace pair follows "dna" in that order, the text comes back unchanged, and the
			// second parse in Deserialize fails again.
			if (openBraceIndex != -1 && closeBraceIndex > openBraceIndex)
			{
				string toReplace = value.Substring(openBraceIndex, closeBraceIndex - openBraceIndex);
				string replaceWith = toReplace.Replace("\",\"", ".");
				// The replace runs on the whole string, so every copy of the matched span is
				// rewritten, not just the one inside dna.
				data = data.Replace(toReplace, replaceWith);
			}
		}

		return data;
	}
}
}
