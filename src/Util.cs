/*
 * Static helpers for a Unity app: logging gated by forceLog, screen-shape checks, attaching
 * callbacks to EventTrigger components, loading sprites and resource streams, values persisted in
 * PlayerPrefs, clock values, and setting color or alpha on whichever visual component a GameObject
 * carries. LoadResourceMessage supplies the byte stream for
 * UnityCharNode.readExpectationsFromFile. Apart from forceLog and PlayerPrefs the methods share no
 * state.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using TMPro;

public class Util {
	public static bool forceLog = false;
	
	/// <summary>
	/// Routes through Log, so it also prints only while forceLog is true.
	/// </summary>
	public static void LogError(string message, System.Object context) {
		Log(message);
	}

	/// <summary>
	/// Writes to the Unity console only while forceLog is true; otherwise the message is discarded.
	/// </summary>
	public static void Log(string message) {
		if(forceLog) {
			Debug.Log(message);
			return;
		}		
	}

	public static bool UsingWideDeviceLikeTablet() {
		// Multiplying by 1.0f avoids integer division; a 1080x1920 screen gives 0.5625, which is
		// not above .65.
		return Screen.width*1.0f/Screen.height>.65f;
	}

	public static bool UsingNotTooTallPhone() {
		// 1080x1920 gives 0.5625 and passes; 1080x2400 gives 0.45 and does not.
		return Screen.width*1.0f/Screen.height > .5f;
	}

	public static bool UsingTablet() {
		return false;
	}

	public static float DeviceDiagonalSizeInInches() {
		// Pixel sizes divided by DPI give inches, and Pythagoras gives the diagonal.
		float screenWidth = Screen.width / Screen.dpi;
		float screenHeight = Screen.height / Screen.dpi;
		float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
		
		return diagonalInches;
		
	}
	
	public delegate void CustomActionVoid();
	public delegate void CustomActionInt(int arg);
	public delegate void CustomActionBool(bool arg);
	public delegate void CustomActionString(string arg);

	/// <summary>
	/// Reuses or adds the EventTrigger and appends a new entry, so repeated calls stack listeners
	/// instead of replacing them. The overloads below differ only in the argument captured when the
	/// listener is added and passed to action.
	/// </summary>
	public static void AddEventTriggerListener(GameObject g, EventTriggerType eventType, CustomActionVoid action) {
		EventTrigger trigger = g.GetComponent<EventTrigger>();
		
		if (trigger == null) { 
			trigger = g.AddComponent<EventTrigger>(); 
		} 
		EventTrigger.Entry entry = new EventTrigger.Entry(); 
		
		entry.eventID = eventType; 
		entry.callback = new EventTrigger.TriggerEvent();
		
		entry.callback.AddListener(delegate(BaseEventData eventData) { 
			action();
		}); 
		
		trigger.triggers.Add(entry); 
	}

	public static void AddEventTriggerListener(GameObject g, EventTriggerType eventType, CustomActionInt action, int arg) {
		EventTrigger trigger = g.GetComponent<EventTrigger>();
		
		if (trigger == null) { 
			trigger = g.AddComponent<EventTrigger>(); 
		} 
		EventTrigger.Entry entry = new EventTrigger.Entry(); 
		
		entry.eventID = eventType; 
		entry.callback = new EventTrigger.TriggerEvent();
		
		entry.callback.AddListener(delegate(BaseEventData eventData) { 
			action(arg);
		}); 
		
		trigger.triggers.Add(entry); 
	}

	public static void AddEventTriggerListener(GameObject g, EventTriggerType eventType, CustomActionBool action, bool arg) {
		EventTrigger trigger = g.GetComponent<EventTrigger>();
		
		if (trigger == null) { 
			trigger = g.AddComponent<EventTrigger>(); 
		} 
		EventTrigger.Entry entry = new EventTrigger.Entry(); 
		
		entry.eventID = eventType; 
		entry.callback = new EventTrigger.TriggerEvent();
		
		entry.callback.AddListener(delegate(BaseEventData eventData) { 
			action(arg);
		}); 
		
		trigger.triggers.Add(entry); 
	}

	public static void AddEventTriggerListener(GameObject g, EventTriggerType eventType, CustomActionString action, string arg) {
		EventTrigger trigger = g.GetComponent<EventTrigger>();
		
		if (trigger == null) { 
			trigger = g.AddComponent<EventTrigger>(); 
		} 
		EventTrigger.Entry entry = new EventTrigger.Entry(); 
		
		entry.eventID = eventType; 
		entry.callback = new EventTrigger.TriggerEvent();
		
		entry.callback.AddListener(delegate(BaseEventData eventData) { 
			action(arg);
		}); 
		
		trigger.triggers.Add(entry); 
	}

	/// <summary>
	/// Loads the file under persistentDataPath into the caller's texture and wraps the whole
	/// texture in a sprite pivoted at its bottom-left corner at 100 pixels per unit.
	/// </summary>
	public static Sprite LoadSpriteFromFile(string file, Texture2D texture) { 
		byte[] fileData = FileUtil.ReadFileBytes(Application.persistentDataPath+"/"+file);
		Log("LOADING SPRITE FROM FILE: "+Application.persistentDataPath+"/"+file);
		texture.LoadImage(fileData);
		
		int PPU = 100;
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), (float)PPU);
	}

	/// <summary>
	/// Caches the identifier in PlayerPrefs; a stored value of three characters or fewer counts as
	/// missing and is replaced.
	/// </summary>
	public static string ReturnDeviceID() {
		string deviceID = PlayerPrefs.GetString("deviceID");
		if(deviceID!=null && deviceID.Length>3) {
			return deviceID;
		}
		deviceID = SystemInfo.deviceUniqueIdentifier;
		PlayerPrefs.SetString("deviceID", deviceID);
		PlayerPrefs.Save();
		return deviceID;
	}

	public static string ReturnUniqueID() {
		return Guid.NewGuid().ToString();
	}

	/// <summary>
	/// Returns true only the first time a key is seen, storing 1 under it; -1 marks an unset key,
	/// so a key already holding -1 also reads as unseen.
	/// </summary>
	public static bool VariableSeenFirstTime(string name) {
		if(PlayerPrefs.GetInt(name, -1)!=-1) {
			return false;
		}else{
			PlayerPrefs.SetInt(name, 1);
			PlayerPrefs.Save();
			return true;
		}
	}

	/// <summary>
	/// Returns null when no resource has this name; a resource that is not a TextAsset makes the
	/// cast throw.
	/// </summary>
	public static byte[] LoadResourceBytes(string name) {
		Object text = Resources.Load(name); 
		if(text==null){
			return null;
		}
		return ((TextAsset)text).bytes;
	}

	/// <summary>
	/// Consumes the leading four bytes before returning, so readers start after them.
	/// </summary>
	public static Message LoadResourceMessage(string name) {
		Message data = new Message((Resources.Load(name) as TextAsset).bytes);
		data.read4Bytes();
		return data;
	}

	public static long now() {
		// Ticks are 100 ns each, so dividing by 10000 gives milliseconds of local time.
		return DateTime.Now.Ticks/10000;
	}

	public static int NowInSeconds() {
		return (int)((DateTime.Now.Ticks/10000)/1000-63745056000L);
	}

	/// <summary>
	/// Fields are zero-padded to two digits and the day field appears only when nonzero: 3725 gives
	/// 01:02:05 and 90061 gives 01:01:01:01.
	/// </summary>
	public static string TimestampFromSeconds (int seconds) {
		int days = seconds / (24 * 60 * 60);
		seconds -= days * (24 * 60 * 60);
		int hours = seconds / (60 * 60);
		seconds -= hours * (60 * 60);
		int minutes = seconds / 60;
		seconds -= minutes * 60;
		if (days == 0)
				return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		
		return days.ToString("00") + ":" + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
	}

	public static long DateInMS(DateTime date) {
		return (date.Ticks)/10000-61620241765000L;
	}

	/// <summary>
	/// Tries components in a fixed order and changes the first found, except that past the
	/// TextMeshProUGUI check a RawImage and a CanvasGroup are both updated if present.
	/// </summary>
	public static void SetAlpha(GameObject o, float alpha) {
		Renderer r = o.GetComponent<Renderer>();
		if (r != null) {
			Color c = r.material.color;
			c.a = alpha;
			r.material.color = c;
		}else{
			SpriteRenderer sr = o.GetComponent<SpriteRenderer>();
			if(r!=null) {
				Color c = sr.material.color;
				c.a = alpha;
				sr.material.color = c;
			}else{
				Image i = o.GetComponent<Image>();
				if(i!=null) {
					Color c = i.color;
					c.a = alpha;
					i.color = c;
				}else{
					TextMeshProUGUI t = o.GetComponent<TextMeshProUGUI>();
					if(t!=null) {
						Color c = t.color;
						c.a = alpha;
						t.color = c;
					}else{
						RawImage ri = o.GetComponent<RawImage>();
						if(ri!=null) {
							Color c = ri.color;
							c.a = alpha;
							ri.color = c;
						}
						CanvasGroup canvasGroup = o.GetComponent<CanvasGroup>();
						if(canvasGroup!=null){
							canvasGroup.alpha=alpha;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same lookup order as SetAlpha, setting the whole color; a CanvasGroup is not touched.
	/// </summary>
	public static void SetColor(GameObject o, Color color) {
		Renderer r = o.GetComponent<Renderer>();
		if(r != null) {
			r.material.color = color;
		}else{
			SpriteRenderer s = o.GetComponent<SpriteRenderer>();
			if(r!=null) {
				s.material.color = color;
			}else{
				Image i = o.GetComponent<Image>();
				if(i!=null) {
					i.color = color;
				}else{
					TextMeshProUGUI t = o.GetComponent<TextMeshProUGUI>();
					if(t!=null) {
						t.color = color;
					}else{
						RawImage ri = o.GetComponent<RawImage>();
						if(ri!=null) {
							ri.color = color;
							
						}
					}
				}
			}
		}
	}

	public static void SetAlpha(TextMeshProUGUI t, float alpha) {
		t.color = new Color(t.color.r, t.color.g, t.color.b, alpha);
	}
	
	/// <summary>
	/// Checks Renderer, Image, then TextMeshProUGUI, and returns 0 when none is present.
	/// </summary>
	public static float GetAlpha(GameObject o) {
		Renderer r = o.GetComponent<Renderer>();
		if(r != null) {
			return r.material.color.a;
		}else{
			Image i = o.GetComponent<Image>();
			if(i!=null) {
				return i.color.a;
			}else{
				TextMeshProUGUI t = o.GetComponent<TextMeshProUGUI>();
				if(t != null) {
					return t.color.a;
				}
			}
		}
		return 0;
	}

	public static string dateString() {
		// Fields are unpadded, so months and days below 10 have one digit.
		return DateTime.Now.Year+"_"+DateTime.Now.Month+"_"+DateTime.Now.Day;
	}
}
