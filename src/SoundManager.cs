/*
 * Plays music on one audio source and sound effects on a pool of 30 sources, all built by Init as
 * children of this object. Clips are loaded by name through ResourceManager and kept in name-keyed
 * caches, so each is loaded once. Music plays either as a single named clip or as a track list,
 * which a 5 s timer advances once a track ends. Nothing plays while the game manager's useMusic is
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {
	private AudioSource bgmSource;
	private const int SFX_BUFFER_COUNT = 30;
	private AudioSource[] sfxSource = new AudioSource[SFX_BUFFER_COUNT];
	
	private List<AudioClipCache> bgmList = new List<AudioClipCache>();
	private List<AudioClipCache> sfxList = new List<AudioClipCache>();
	
	private AudioListener audioListener;
	
	private float bgmTime = 0;
	
	public bool useSound = true;
	public bool useBGM = true;
	public bool isBGMPlaying = false;
	public bool isPaused = false;
	private int sfxIndex = 0;
	
	private bool isInit = false;
	
	private List<string> trackList = new List<string>();
	private int trackNo = 0;
	
	private ResourceManager resourceManager;
	
	private string lastMode = "BGM";
	private string lastBGMName = string.Empty;
	
	private System.Random rng = new System.Random();
	
	void Awake()
	{
		this.Init();
	}
	
	public void Init()
	{
		// The flag makes repeat calls do nothing, so the sources are built only once.
		if(this.isInit)
			return;
		
		this.resourceManager = new ResourceManager();
		
		this.audioListener = new GameObject("audioLisenter").AddComponent<AudioListener>();
		this.audioListener.transform.parent = this.transform;
		this.audioListener.name = "audioListener";
		
		this.bgmSource = new GameObject("bgmSource").AddComponent<AudioSource>();
		this.bgmSource.transform.parent = this.transform;
		this.bgmSource.name = "bgmSource";
		
		this.bgmSource.volume = 0.5f;
		
		for(int i = 0; i < SFX_BUFFER_COUNT; i++) {
			this.sfxSource[i] = new GameObject("sfxSource"+(i+1)).AddComponent<AudioSource>();
			this.sfxSource[i].transform.parent = this.transform;
			this.sfxSource[i].volume = 0.5f;
		}
		
		this.isInit = true;
	}
	
	public int PreloadSFX(string soundName)
	{
		AudioClipCache temp = new AudioClipCache();
		// The entry is appended without checking for the name, and the returned index is its place
		// in sfxList. PlaySFX calls this only when the name is missing.
		temp.audioClip = resourceManager.LoadSound(soundName);
		temp.audioName = soundName;
		this.sfxList.Add(temp);
		
		return (this.sfxList.Count - 1);
	}
	
	public int PreloadBGM(string soundName)
	{
		AudioClipCache temp = new AudioClipCache();
		temp.audioClip = resourceManager.LoadSound(soundName);
		temp.audioName = soundName;
		this.bgmList.Add(temp);
		
		return (this.bgmList.Count - 1);
	}
	
	public int PlaySFX(string soundName, bool loop = false)
	{
		if( GameManager.Instance.useMusic == 0)
			return -1;
		
		int audioIndex = -1;
		// This is a linear search by name. On a miss the clip is loaded and cached, so the first
		// play of a sound reads it from disk or Resources.
		for(int i = 0; i < this.sfxList.Count; i++) {
			if(this.sfxList[i].audioName == soundName) {
				audioIndex = i;
				break;
			}
		}

		if(audioIndex == -1) {
			audioIndex = this.PreloadSFX(soundName);
		}
		
		// Scans forward from the last slot, wrapping after 30, to the first source not playing;
		// when all 30 play, the slot it started from is taken over. The returned slot index is
		// what StopSFX takes.
		int scanned = 0;
		while(this.sfxSource[this.sfxIndex].isPlaying && scanned++ < SFX_BUFFER_COUNT) {
			this.sfxIndex++;
			if (this.sfxIndex >= SFX_BUFFER_COUNT)
				this.sfxIndex = 0;
		}
		
		this.sfxSource[this.sfxIndex].loop = loop;
		this.sfxSource[this.sfxIndex].clip = this.sfxList[audioIndex].audioClip;
		this.sfxSource[this.sfxIndex].Play();
		
		int retIndex = this.sfxIndex;
		// Moving past the slot just used makes the next call start its scan at the following
		// source; slot 29 wraps to 0.
		this.sfxIndex++;
		if (this.sfxIndex >= SFX_BUFFER_COUNT)
			this.sfxIndex = 0;
		
		return retIndex;
	}
	
	public void StopSFX(int _sfxIndex)
	{
		// Takes the slot index that PlaySFX returned. That slot may since have been reused by
		// another sound, which this would then stop.
		this.sfxSource[_sfxIndex].Stop();
		this.sfxSource[_sfxIndex].clip = null;
		this.sfxSource[_sfxIndex].loop = false;
	}
	
	public void PauseBGM()
	{
		if( GameManager.Instance.useMusic == 0)
			return;

		isPaused = true;
		// The position is saved even if nothing is playing, and ResumeBGM restores it before
		// playing.
		this.bgmTime = bgmSource.time;
		if(this.isBGMPlaying) {
			this.bgmSource.Pause();
		}
		this.isBGMPlaying = false;
	}
	
	public void ResumeBGM()
	{
		if( GameManager.Instance.useMusic == 0)
			return;
		
		isPaused = false;
		// Music stopped by StopBGM stays stopped.
		if(this.lastBGMName == string.Empty)
			return;
		this.bgmSource.time = this.bgmTime;
		if(this.isBGMPlaying == false) {
			this.bgmSource.Play();
		}
		this.isBGMPlaying = true;
	}
	
	// Fisher-Yates Shuffle
	void Shuffle<T>(IList<T> list)
	{
		int n = list.Count;
		while(n > 1) {
			n--;
			int k = rng.Next (n+1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
	
	public void ShuffleBGMTrack()
	{
		this.Shuffle<string>(this.trackList);
	}
	
	public void AddBGMTrack(string newTrack)
	{
		this.trackList.Add (newTrack);
	}
	
	public void PlayBGMTrack(int newTrackNo = -1)
	{
		if(this.trackList.Count == 0)
			return;
			
		if(this.lastMode == "TRACK" && this.isBGMPlaying == true) {
			return;
		}
		
		if(newTrackNo == -1) {		
			// With three tracks and trackNo 2, track 2 plays and trackNo becomes 3, which the
			// check below wraps to 0. A given newTrackNo plays that track and leaves trackNo
			// unchanged.
			this.PlayBGM(this.trackList[this.trackNo++], false);
		}
		else {
			this.PlayBGM(this.trackList[newTrackNo++], false);
		}
		
		if(this.trackNo >= this.trackList.Count) {
			this.trackNo = 0;
		}
		
		this.lastMode = "TRACK";
		
		// The poll starts after 5 s and repeats every 5 s, so a finished track may be followed by
		// up to 5 s of silence.
		this.CancelInvoke("CheckBGMFinished");
		this.InvokeRepeating("CheckBGMFinished", 5f, 5f);
	}
	
	private void CheckBGMFinished()
	{
		// isBGMPlaying must be cleared first, or PlayBGMTrack would return early in track mode.
		if(this.bgmSource.isPlaying == false && this.isPaused == false) {
			this.isBGMPlaying = false;
			this.PlayBGMTrack(-1);
		}
	}
	
	public int PlayBGM(string soundName, bool loop = true)
	{
		if( GameManager.Instance.useMusic == 0)
			return -1;

		// Asking again for the clip that is already playing does not restart it.
		if(soundName == this.lastBGMName && this.isBGMPlaying == true) {
			return -1;
		}
		
		this.lastMode = "BGM";
		
		int audioIndex = -1;
		for(int i = 0; i < this.bgmList.Count; i++) {
			if(this.bgmList[i].audioName == soundName) {
				audioIndex = i;
				break;
			}
		}
		
		if(audioIndex == -1) {
			audioIndex = this.PreloadBGM(soundName);
		}
		
		this.bgmSource.loop = loop;
		this.bgmSource.clip = this.bgmList[audioIndex].audioClip;
		// While paused, only the clip is set, and ResumeBGM starts it later from its beginning.
		this.bgmTime = 0;
		if(this.isPaused == false) {
			this.bgmSource.time = 0;
			this.isBGMPlaying = true;
			this.bgmSource.Play();
		}
		
		// The name is kept even while paused, which is what lets ResumeBGM start this clip later.
		lastBGMName = this.bgmList[audioIndex].audioName;
		return audioIndex;
	}
	
	public void StopBGM()
	{
		this.bgmSource.Stop();
		this.isBGMPlaying = false;
		// An empty name makes ResumeBGM do nothing and lets PlayBGM start the same clip again.
		this.lastBGMName = string.Empty;
	}
	
	public void SetBGMVolume(float volume = 1f)
	{
		this.bgmSource.volume = volume;
	}
	
	public void SetSFXVolume(float volume = 1f)
	{
		for(int i = 0; i < this.sfxSource.Length; i++) {
			this.sfxSource[i].volume = volume;
		}
	}
	
	void OnApplicationPause(bool pause)
	{
		if(pause) {
			// The track poll is stopped while paused, so it cannot read the paused source as a
			// finished track; it is restarted on resume.
			if(this.lastMode == "TRACK") {
				this.CancelInvoke("CheckBGMFinished");
			}
			this.PauseBGM();
		}
		else {
			this.ResumeBGM();
			
			if(this.lastMode == "TRACK") {
				this.InvokeRepeating("CheckBGMFinished", 5f, 5f);
			}
		}
	}
	
	private class AudioClipCache {
		public AudioClip audioClip;
		public string audioName;
	}
}
