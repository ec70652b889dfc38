/*
 * Shows one banner ad from a web service, fetched as XML that names an image asset, a click URL
 * and an ad id. Start sets the platform and starts LoadIconAd, which either downloads a new ad and
 * caches its image file and XML, or reuses that cache. Only after that does adLoaded let OnGUI
 * draw. OnGUI scrolls through quarter-height strips of the image, fades it as ToggleVisibility
 * asks, and turns a click into a logging request plus opening the URL.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.IO;
using System;
using System.Text;

namespace Mivalix.Ads {
	public class AdNetAds : MonoBehaviour {
		
		public string appName;
		public AdPositions adPosition = AdPositions.TOP;
		public bool visible = true;
		/// <summary>
		/// Minutes between fresh fetches. A missing cache file shortens the wait to 2 minutes.
		/// </summary>
		public int adTimeoutInMinutes = 20;

		public enum AdPositions{
			TOP,
			BOTTOM,
			CENTER
		}
		
		private string servicePath = "http://ads.example/";
		private string platform = string.Empty;
		private bool adLoaded;
		
		private float timer;
		private float alpha;
		private float toAlpha = 1f;
		
		private Texture2D adTexture;
		private GUIStyle cleanStyle = new GUIStyle();
		private XmlDocument adData;
		
		private void Start() {
			
			platform = "android";
			LoadAd();
		}
		
		private float pos;
		
		public void LoadAd() {
			StartCoroutine(LoadIconAd());
		}

		/// <summary>
		/// Only sets the fade target; the visible field is untouched. OnGUI stops drawing and stops
		/// taking clicks once alpha falls to 0.01 or below.
		/// </summary>
		public void ToggleVisibility(bool visible) {
			toAlpha = visible ? 1 : 0;
		}
		
		private void OnGUI() {
		
			if (!visible || !adLoaded) {
				return;
			}
			
			// OnGUI runs for several events a frame; time moves on at the repaint alone.
			float deltaTime = Event.current.type == EventType.Repaint ? Time.deltaTime : 0f;
			timer += deltaTime;
			// Steps a quarter every 4 s of repaint time. At timer 9 s, (int)(9 / 4) = 2, so p =
			// 0.5. pos eases toward p to slide between strips.
			float p = (int)(timer / 4f) / 4f;
			pos = Mathf.Lerp(pos, p, deltaTime * 8f);
			GUI.depth = 10;
			
			// Builds a 4:1 rect about a quarter of the screen tall. At Screen.height 850, height
			// is 200 and width is 800, with y at 25 for TOP, 325 for CENTER and 625 for BOTTOM.
			int height = (int)(Screen.height / 4.25f);
			int width = height * 4;
			int y = 0;
			
			switch(adPosition){
				case AdPositions.TOP:
					y = height / 8;
				break;
				case AdPositions.CENTER:
					y = (Screen.height - height) / 2;
				break;
				case AdPositions.BOTTOM:
					y = Screen.height - height - height / 8;
				break;
			}
			
			alpha = Mathf.Lerp(alpha, toAlpha, deltaTime * 4f);
			
			if (alpha <= 0.01f) {
				return;
			}
			
			GUI.color = new Color(1f, 1f, 1f, alpha);
			// Draws a quarter-height strip starting at v = 0.75 - pos. Repeat wrap lets pos grow
			// past 1 and cycle the strips. While fading, the image drops by up to one ad height.
			GUI.DrawTextureWithTexCoords(new Rect((Screen.width - width) / 2, y + (1f - alpha) * height, width, height), adTexture, new Rect(0, 0.75f - pos, 1, 0.25f));
			GUI.color = Color.white;
			
			GUI.depth = 9;
			// An invisible button covers the ad area, without the fade offset. It reads the adid
			// and url nodes of the current XML.
			if (GUI.Button(new Rect((Screen.width - width) / 2, y, width, height), string.Empty, cleanStyle)) {
				StartCoroutine(LogClick(adData.DocumentElement.SelectSingleNode("adid").InnerText));
				Application.OpenURL(adData.DocumentElement.SelectSingleNode("url").InnerText);
			}
			
		}
		
		private IEnumerator LogClick(string adid) {
			WWW www = new WWW(servicePath + "?app=" + appName + "&platform=" + platform + "&method=log&adid=" + adid);
			yield return www;
		}
		
		private IEnumerator LoadIconAd() {
			// With no stored time, the default of 0 ticks gives a span of centuries, so the first
			// run always fetches.
			DateTime lastShown = new DateTime(long.Parse(PlayerPrefs.GetString("AdNetAd_" + appName, "0")));
			DateTime currentTime = DateTime.Now;
			
			TimeSpan span = currentTime - lastShown;
			
			var fileName = Application.persistentDataPath + "/adnetad_" + appName + ".dat";
			
			// Example: a fetch 5 minutes ago triggers a new one only if the cache file is gone. A
			// fetch 1 minute ago with no file neither fetches nor loads, so no ad shows this time.
			// The time is saved before the request, so a failed fetch also waits for the next
			// window.
			if (span.TotalMinutes >= adTimeoutInMinutes || (span.TotalMinutes >= 2d && !File.Exists(fileName))) {
				PlayerPrefs.SetString("AdNetAd_" + appName, currentTime.Ticks.ToString());
				PlayerPrefs.DeleteKey("AdNetAdData_" + appName);
				if (File.Exists(fileName)) {
					File.Delete(fileName);
				}
				
				WWW www = new WWW(servicePath + "?app=" + appName + "&platform=" + platform + "&method=getad");
				
				yield return www;
				
				if (www.error == null) {
					
					string data = www.text;
					adData = new XmlDocument();
					bool isOk = false;
					
					try {
						adData.LoadXml(data);
						isOk = true;
						
					} catch {
						// Ignore
					}
					
					if (isOk) {
						
						www.Dispose();
						
						// The asset node's text is the image URL downloaded next.
						string assetUrl = adData.DocumentElement.SelectSingleNode("asset").InnerText;
						
						www = new WWW(assetUrl);
						
						yield return www;
						
						if (www.error == null) {
							try {
								// LoadImage replaces the 1024x1024 size with the image's own.
								Texture2D tex = new Texture2D(1024, 1024, TextureFormat.RGB24, false);
								tex.wrapMode = TextureWrapMode.Repeat;
								
								var bytes = www.bytes;
								
								tex.LoadImage(bytes);
								tex.Apply();
								
								// Frees the previous runtime texture before replacing it;
								// OnDestroy does the same for the last one.
								Destroy(adTexture);
								adTexture = tex;
								tex = null;
								
								// Both the image bytes and the XML are cached, because the cache
								// branch below needs the image to draw and the XML to handle
								// clicks.
								File.WriteAllBytes(fileName, bytes);
								
								bytes = null;
								
								PlayerPrefs.SetString("AdNetAdData_" + appName, data);
								
								adLoaded = true;
								
							} catch {
								// Ignore
							}
						}
					}
				}
				
				www.Dispose();
				
			} else if (File.Exists(fileName)) {
				
				// Cache path: any read, image or XML failure leaves adLoaded false and the ad
				// hidden.
				try {
					
					var bytes = File.ReadAllBytes(fileName);

					if (bytes != null) {
						Texture2D tex = new Texture2D(1024, 1024, TextureFormat.RGB24, false);
						tex.wrapMode = TextureWrapMode.Repeat;
						tex.LoadImage(bytes);
						tex.Apply();

						Destroy(adTexture);
						adTexture = tex;
						tex = null;
						
						var data = PlayerPrefs.GetString("AdNetAdData_" + appName, string.Empty);
						adData = new XmlDocument();
						
						adData.LoadXml(data);
						
						adLoaded = true;
					}
					
				} catch {
					// Ignore
				}

			}
		}
		
		private void OnDestroy() {
			Destroy(adTexture);
			adTexture = null;
		}
	}
}
