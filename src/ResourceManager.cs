/*
 * Loads sounds and textures, preferring a file of that name under the app's persistent data folder
 * and falling back to the asset bundled in Resources. Extensions are tried in a fixed order and
 * the first file found wins; the bare name is tried last.
 */
using UnityEngine;
using System.IO;

public class ResourceManager : MonoBehaviour {

	public AudioClip LoadSound(string soundName)	
	{
		AudioClip retValue;
		string path = Application.persistentDataPath + "/";
		string lookupFileName = string.Empty;
		
		// For "Sounds/bubble_touch", the .wav file under the persistent data path is checked
		// first, then .mp3, then .ogg, then the name with no extension.
		if(File.Exists(path + soundName + ".wav")) {
			lookupFileName = path + soundName + ".wav";
		} else if(File.Exists(path + soundName + ".mp3")) {
			lookupFileName = path + soundName + ".mp3";
		} else if(File.Exists(path + soundName + ".ogg")) {
			lookupFileName = path + soundName + ".ogg";
		} else if(File.Exists(path + soundName)) {
			lookupFileName = path + soundName;
		}
		
		if(lookupFileName != string.Empty) {
			WWW www = new WWW("file://" + lookupFileName);
			// The clip is taken only once the local file is read in full.
			while(!www.isDone) {
			}
			retValue = www.GetAudioClip(false);
			www.Dispose();
		} else {	
			// Resources.Load with an as-cast gives null when no AudioClip of that name is bundled.
			retValue = Resources.Load(soundName, typeof(AudioClip)) as AudioClip;
		}
		return retValue;
	}
	
	public Texture2D LoadTexture(string textureName)
	{		
		Texture2D retTexture;
		string path = Application.persistentDataPath + "/";
		string lookupFileName = string.Empty;
		
		if (File.Exists(path + textureName + ".png")) {
			lookupFileName = path + textureName + ".png";
		} else if (File.Exists(path + textureName + ".jpg")) {
			lookupFileName = path + textureName + ".jpg";
		} else if (File.Exists(path + textureName + ".tga")) {
			lookupFileName = path + textureName + ".tga";
		} else if (File.Exists(path + textureName + ".gif")) {
			lookupFileName = path + textureName + ".gif";
		} else if (File.Exists(path + textureName)) {
			lookupFileName = path + textureName;
		}
		
		if(lookupFileName != string.Empty) {
			byte[] bytes = System.IO.File.ReadAllBytes(lookupFileName);
    		// The 2x2 size is only a placeholder; LoadImage replaces it with the image's own size.
    		retTexture = new Texture2D(2, 2, TextureFormat.RGB24, false);
    		// LoadImage reads only PNG and JPG; for any other file the bundled asset is taken.
    		if(!retTexture.LoadImage(bytes)) {
    			retTexture = Resources.Load(textureName, typeof(Texture2D)) as Texture2D;
    		}
		} else {
			retTexture = Resources.Load(textureName, typeof(Texture2D)) as Texture2D;
		}
		return retTexture;
	}
}
