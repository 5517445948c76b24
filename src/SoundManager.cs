using UnityEngine;

/// <summary>
/// Plays effects and music and keeps the sound and music toggles in PlayerPrefs.
/// </summary>
public class SoundManager : MonoBehaviour {
	
	public AudioClip targetSliceEffect;
	public AudioClip distractionSliceEffect;
	public AudioClip timePressureTickingEffect;
	public AudioClip highScoreAchievedEffect;
	public AudioClip perfectBatchTurnInEffect;
	public AudioClip imperfectBatchTurnInEffect;
	
	public AudioClip[] fruitFallEffect;
	
	/// <summary>
	/// Static, so it survives scene loads. It is set to 0 or 1 from the sound setting and scales
	/// the batch turn-in sounds.
	/// </summary>
	public static float MasterButtonVolume = 1.0f;
	
	// Sound settings
	public bool effectsEnabled;
	public bool musicEnabled;
	
	// Objects used to play the sounds
	AudioSource targetFruitEffectSource;
	AudioSource distractionFruitEffectSource;
	AudioSource backgroundSource;
	AudioSource timeTickingSource;
	AudioSource fruitFallingSource;
	
	/// <summary>
	/// The minimum time between 2 successive target fruit slices to play the target
	/// fruit effect. Without it the sound is assaulting when multiple high-speed cuts are made
	/// </summary>
	public long minimumDelayBetweenTargetSliceEffects = 200; // in ms

	long lastSliceOccurrenceTime;
	
	ScoreKeeper scoreKeeper;
	SliceGameManager gameManager;
	
	// Time before end of the game to start playing the ticking sound
	public float tickSoundStartTime = 5.0f;
	
	#region PlayerPrefsKeys
	const string SoundPlayerPrefKey = "SoundSetting";
	const string MusicPlayerPrefKey = "MusicSetting";
	#endregion
	
	// Use this for initialization
	void Start () 
	{
		// Get corresponding objects in the scene
		scoreKeeper = (ScoreKeeper)FindObjectOfType(typeof(ScoreKeeper));
		gameManager = (SliceGameManager)FindObjectOfType(typeof(SliceGameManager));
		
		// Cache the components
		AudioSource[] allComponents = GetComponents<AudioSource>();
		
		// Enumerate them in the order they are in the list (read from Unity inspector for sound manager)
		targetFruitEffectSource 	= allComponents[0];
		distractionFruitEffectSource 	= allComponents[1];
		backgroundSource 			= allComponents[2];
		timeTickingSource 			= allComponents[3];
		fruitFallingSource 			= allComponents[4];
		
		// Assign the sounds to the correct sources. The ticking sound is 
		// always in a loop and doesn't change
		targetFruitEffectSource.clip = targetSliceEffect;
		distractionFruitEffectSource.clip = distractionSliceEffect;
		timeTickingSource.clip = timePressureTickingEffect;
		
		// The saved setting is read, defaulting to on, and written straight back, so the key
		// exists and MasterButtonVolume matches it.
		effectsEnabled = IsSoundEnabled();
		SaveSoundSetting(effectsEnabled);
		
		musicEnabled = IsMusicEnabled();
		SaveMusicSetting(musicEnabled);
		
		// The background music loops for as long as music is on
		backgroundSource.loop = true;
		if(musicEnabled)
			backgroundSource.Play();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// gameManager is null in scenes without a SliceGameManager, such as the menu, so the
		// ticking logic is skipped there.
		if(gameManager == null)
			return;
		
		/// Start playing the ticking sound once the remaining time falls behind the tick start time.
		/// This should be implemented here, because setting a trigger from the 
		/// time keeper class will be assaulting, as the remaining time is updated continuously
		if(gameManager.currentGameState == SliceGameManager.GameState.Slicing)
		{
			// Ticking plays only in Slicing while under the threshold. Removing, pause and game
			// over silence it.
			if(scoreKeeper.timeRemaining < tickSoundStartTime)
			{
				StartTimeTickingLoop();
			}
			else
			{
				StopTimeTickingLoop();
			}
		}
		else
		{
			StopTimeTickingLoop();
		}
	}
	
	
	// Play sounds directly from the sound manager, not from fruit
	public void OnTargetFruitSliced()
	{
		if(effectsEnabled == false)
			return;
	
		// Check the minimum delay since last effect
		// Without this, if slice was performed from multiple colliders, too many sounds
		// will be played
		
		long now = (long)(Time.time * 1000);
		// Drops repeat triggers within 200 ms, for example one cut hitting several colliders.
		if(now - lastSliceOccurrenceTime < minimumDelayBetweenTargetSliceEffects)
		{
			return;
		}
		
		lastSliceOccurrenceTime = now;
		
		if(targetSliceEffect != null)
		{
			targetFruitEffectSource.Play();
		}
	}
	
	public void OnDistractionFruitSliced()
	{
		if(effectsEnabled == false)
			return;

		// No Time checks for distraction sounds, because no multi sound collision should occur
		if(distractionSliceEffect != null &&
			distractionFruitEffectSource.isPlaying == false)
		{
			distractionFruitEffectSource.Play();
		}
	}
	
	public void OnFruitFellOnTable()
	{
		if(effectsEnabled == false)
			return;
		
		// Picks a random clip. An empty array throws here.
		NGUITools.PlaySound(fruitFallEffect[Random.Range(0, fruitFallEffect.Length)]);
	}
	

	#region toggles
	public void OnEffectsToggled(bool effectsEnabled)
	{
		// If the effects are muted - stop all playing now
		this.effectsEnabled = effectsEnabled;
		
		// Stop all sounds
		targetFruitEffectSource.Stop();
		distractionFruitEffectSource.Stop();
		timeTickingSource.Stop();
		
		SaveSoundSetting(effectsEnabled);
	}
	
	public void OnMusicToggled(bool musicEnabled)
	{
		// If the music is muted - stop playing now, else start it again
		this.musicEnabled = musicEnabled;
		
		// Stop only background sound. Sound effects are toggled separately
		backgroundSource.Stop();
		if(musicEnabled)
			backgroundSource.Play();
		
		SaveMusicSetting(musicEnabled);
	}
	#endregion
	
	#region loops and state dependencies
	public void StartTimeTickingLoop()
	{
		// Returns early while already playing, so calling this every frame does not restart the
		// loop.
		if(effectsEnabled == false ||
			timeTickingSource.isPlaying)
			return;
		
		timeTickingSource.loop = true;
		timeTickingSource.Play();
	}
	
	public void StopTimeTickingLoop()
	{
		if(timeTickingSource.isPlaying)
		{
			timeTickingSource.Stop();
		}
	}
	
	//Directly call this to play the sound
	public void PlayYaaaaaaaySound()
	{
		if(effectsEnabled)
		{
			NGUITools.PlaySound(highScoreAchievedEffect);
		}
	}
	
	#endregion
	
	public void PlayFruitSound(Fruit fruit)
	{
		if(effectsEnabled)
		{
			NGUITools.PlaySound(fruit.cutSound);
		}
	}
	
	public void PlayPerfectBatchSound()
	{
		if(effectsEnabled)
		{
			NGUITools.PlaySound(perfectBatchTurnInEffect, MasterButtonVolume * 0.7f);
		}
	}
	
	public void PlayImperfectBatchSound()
	{
		if(effectsEnabled)
		{
			NGUITools.PlaySound(imperfectBatchTurnInEffect, MasterButtonVolume * 0.7f);
		}
	}
	
	public bool IsMusicEnabled()
	{
		return PlayerPrefs.GetInt(MusicPlayerPrefKey, 1) == 1;
	}
	
	public bool IsSoundEnabled()
	{
		return PlayerPrefs.GetInt(SoundPlayerPrefKey, 1) == 1;
	}
	
	#region Player pref saving
	void SaveMusicSetting(bool musicEnabled)
	{
		PlayerPrefs.SetInt(MusicPlayerPrefKey, musicEnabled ? 1 : 0);
	}
	
	void SaveSoundSetting(bool soundEnabled)
	{
		PlayerPrefs.SetInt(SoundPlayerPrefKey, soundEnabled ? 1 : 0);
		// Set the button volume as well - to adjust for the sound setting
		MasterButtonVolume = soundEnabled ? 1 : 0;
	}
	#endregion
}
