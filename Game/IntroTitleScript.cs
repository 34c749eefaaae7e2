/*
 * Runs a timed intro sequence from a phase number and a per-phase timer. Phases 1 and 2 fade a
 * black overlay out and back in around the company and publisher images. Phase 3 fades in the
 * title text and prompt, and phase 4 holds them and enables sign-in. Phase 5 fades everything out
 * after a player joins, and phase 6 calls Finish to load the "loadUserData" scene. Awake tracks
 * connected controllers and sets the configs, and Start finds and hides the scene objects; an A
 * press on any tracked controller skips phases 1 to 3.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using zaldeLix;

public class IntroTitleScript : MonoBehaviour
{
/// <summary>
/// Seconds spent in the current phase; it is reset to 0 on each timed phase change.
/// </summary>
private float timer;
private int index = -1;
private int phase = 1;
private Transform blackness;
private Transform purpleness;
private GameObject loading;
private GUITexture companyName;
private GUITexture publisherName;
private GUIText bigGUIText;
private GUIText smallGUIText;
private GUIText promptGUIText;
private GUITexture aButton;
   
/// <summary>
/// Controllers that are currently connected, kept free of duplicates by the two handlers below;
/// Update polls this list for the A button.
/// </summary>
private List<Controllers.Controller> _connectedControllers;

public void Awake()
{
	tinyManager.Initialize();
   
   	_connectedControllers = new List<Controllers.Controller>();
   
	Controllers.onConnect += handleControllerConnect;
	Controllers.onDisconnect += handleControllerDisconnect;
   
   	// Initialize zaldeLix systems
   
   	// Initialize configs. For demo purposes here is a standard classes for config
	Config.systemConfig = new zaldeLixSystemConfig();
	Config.statsConfig = new zaldeLixStatsConfig();
	Config.achievementsConfig = new zaldeLixAchievementsConfig();
	Config.eventsConfig = new zaldeLixEventsConfig();
   
	Debug.Log("!??!!!!!!!! achievements init!");
}

public void handleControllerConnect(Controllers.Controller controller)
{
	if(!_connectedControllers.Contains(controller))
		_connectedControllers.Add(controller);
}

public void handleControllerDisconnect(Controllers.Controller controller)
{
	if(_connectedControllers.Contains(controller))
		_connectedControllers.Remove(controller);
}


public void Start()
{
	Players.onPlayerJoin += p => handleSignIn(p);

	// Both images, all texts and the A button start at alpha 0, so the phases below only fade them
	// in from invisible.
	timer = 0;
	index = -1;
	
	bigGUIText = this.transform.Find("BigText").GetComponent<GUIText>();
	smallGUIText = bigGUIText.gameObject.transform.Find("SmallText").GetComponent<GUIText>();
	promptGUIText = bigGUIText.gameObject.transform.Find("PromptText").GetComponent<GUIText>();
	aButton = promptGUIText.gameObject.transform.Find("AButton").GetComponent<GUITexture>();
	
	
	Color c = bigGUIText.color;
	c.a = 0;
	bigGUIText.color = c;
	c = smallGUIText.color;
	c.a = 0;
	smallGUIText.color = c;
	c = promptGUIText.color;
	c.a = 0;
	promptGUIText.color = c;
	c = aButton.color;
	c.a = 0;
	aButton.color = c;
	
	companyName = GameObject.Find("CompanyNameImage").transform.GetComponent<GUITexture>();
	publisherName = GameObject.Find("PublisherNameImage").transform.GetComponent<GUITexture>();

	// The image is scaled to at most 1024 pixels or 80% of the screen width, and its height keeps
	// the original aspect. For example, an 800x200 inset on a 1000-pixel-wide screen gives width
	// min(1024, 800) = 800 and height 800/4 = 200.
	var aspect = companyName.pixelInset.width/companyName.pixelInset.height;
	var newWidth = Mathf.Min(1024, Screen.width*.8f);
	Rect inset = companyName.pixelInset;
	inset.width = newWidth;
	companyName.pixelInset = inset;
	var newHeight = companyName.pixelInset.width/aspect;	
	inset = companyName.pixelInset;
	inset.height = newHeight;
	companyName.pixelInset = inset;
	inset = companyName.pixelInset;
	// Centring the inset on its own origin places the image centred on the object's position.
	inset.center = new Vector2(.5f, .5f);
	companyName.pixelInset = inset;
	
	// Same resizing as the company image, but capped at 1440 pixels wide.
	aspect = publisherName.pixelInset.width/publisherName.pixelInset.height;
	newWidth = Mathf.Min(1440, Screen.width*.8f);
	inset = publisherName.pixelInset;
	inset.width = newWidth;
	publisherName.pixelInset = inset;
	newHeight = publisherName.pixelInset.width/aspect;	
	inset = publisherName.pixelInset;
	inset.height = newHeight;
	publisherName.pixelInset = inset;
	inset = publisherName.pixelInset;
	inset.center = new Vector2(.5f, .5f);
	publisherName.pixelInset = inset;
	
	loading = GameObject.Find("Loading");
	loading.SetActive(false);
	
	blackness = GameObject.Find("blackness").transform;
	purpleness = GameObject.Find("purpleness").transform;
	
	purpleness.GetComponent<Renderer>().material.color = new Color(157f/255,214f/255,210f/255);
	c = blackness.GetComponent<Renderer>().material.color;
	c.a = 1;
	blackness.GetComponent<Renderer>().material.color = c;
	c = purpleness.GetComponent<Renderer>().material.color;
	c.a = 1;
	purpleness.GetComponent<Renderer>().material.color = c;
	c = publisherName.color;
	c.a = 0;
	publisherName.color = c;
	c = companyName.color;
	c.a = 0;
	companyName.color = c;
	
	GameManagerScript.gameMusic.attemptChangeTrack("menu");
}

public void Update()
{
	// True if any connected controller pressed A this frame; it lets phases 1 to 3 end early.
	var foundButton = false;
	var i = 0;
	while(i < _connectedControllers.Count)
	{
		if (_connectedControllers[i].GetButtonDown(Controllers.Controller.Button.A))
			foundButton = true;
		i++;
	}	
		
	Color c;
	switch (phase)
	{
		case 1:
			c = purpleness.GetComponent<Renderer>().material.color;
			c.a = 1;
			purpleness.GetComponent<Renderer>().material.color = c;
			
			if (timer < 5) {
				c = blackness.GetComponent<Renderer>().material.color;
				// The black overlay fades out over the first 2 s (t = 1 gives alpha 0.5). The logo
				// fades in from 1.75 s to 2.75 s.
				c.a = 1-Mathf.Clamp(timer,0,2)/2;
				blackness.GetComponent<Renderer>().material.color = c;
				c = companyName.color;
				c.a = Mathf.Clamp(timer-1.75f,0,1);
				companyName.color = c;
			}
			else {
				c = blackness.GetComponent<Renderer>().material.color;
				// After 5 s the logo fades out between 5.1 s and 6.1 s, and the black overlay
				// returns between 6 s and 8 s.
				c.a = Mathf.Clamp(timer-6,0,2)/2;
				blackness.GetComponent<Renderer>().material.color = c;
				c = companyName.color;
				c.a = 1-Mathf.Clamp(timer-5.1f,0,1);
				companyName.color = c;
			}
			
			// The phase moves on after 8 s, or at once on an A press.
			if ((foundButton) || (timer > 8)){
				timer = 0;
				phase = 2;
			}
			break;
			
		case 2:
			c = purpleness.GetComponent<Renderer>().material.color;
			c.a = 1;
			purpleness.GetComponent<Renderer>().material.color = c;
			c = companyName.color;
			c.a = 0;
			companyName.color = c;
			
			if (timer < 5)
			{
				c = blackness.GetComponent<Renderer>().material.color;
				c.a = 1-Mathf.Clamp(timer,0,2)/2;
				blackness.GetComponent<Renderer>().material.color = c;
				c = publisherName.color;
				c.a = Mathf.Clamp(timer-1.75f,0,1);
				publisherName.color = c;
			}
			else {
				c = blackness.GetComponent<Renderer>().material.color;
				c.a = Mathf.Clamp(timer-6,0,2)/2;
				blackness.GetComponent<Renderer>().material.color = c;
				c = publisherName.color;
				c.a = 1-Mathf.Clamp(timer-5.1f,0,1);
				publisherName.color = c;
			}
			
			
			if ((foundButton) || (timer > 8)){
				timer = 0;
				phase = 3;
				
				// The colour overlay is hidden before phase 3, which shows the text over the
				// fading black overlay alone.
				c = purpleness.GetComponent<Renderer>().material.color;
				c.a = 0;
				purpleness.GetComponent<Renderer>().material.color = c;
			
			}
			break;
			
		case 3:
			c = publisherName.color;
			c.a = 0;
			publisherName.color = c;
			c = purpleness.GetComponent<Renderer>().material.color;
			c.a = 0;
			purpleness.GetComponent<Renderer>().material.color = c;

			c = blackness.GetComponent<Renderer>().material.color;
			c.a = 1-Mathf.Clamp(timer,0,2)/2;
			blackness.GetComponent<Renderer>().material.color = c;
			c = bigGUIText.color;
			// The texts come in one after another: big text from 2.5 s to 3.5 s, small text from 3
			// s to 4 s, and the prompt from 5.5 s to 6.5 s. The A button reaches only half alpha.
			c.a = Mathf.Clamp(timer-2.5f,0,1);
			bigGUIText.color = c;
			c = smallGUIText.color;
			c.a = Mathf.Clamp(timer-3,0,1);
			smallGUIText.color = c;
			c = promptGUIText.color;
			c.a = Mathf.Clamp(timer-5.5f,0,1);
			promptGUIText.color = c;
			c = aButton.color;
			c.a = 0.5f*Mathf.Clamp(timer-5.5f,0,1);
			aButton.color = c;
			
			if ((foundButton) || (timer > 6.5f))
			{
				timer = 0;
				phase = 4;
			}
			
			break;
			
		case 4:
			c = blackness.GetComponent<Renderer>().material.color;
			c.a = 0;
			blackness.GetComponent<Renderer>().material.color = c;
			
			c = bigGUIText.color;
			c.a = 1;
			bigGUIText.color = c;
			c = smallGUIText.color;
			c.a = 1;
			smallGUIText.color = c;
			c = promptGUIText.color;
			c.a = 1;
			promptGUIText.color = c;
			c = aButton.color;
			c.a = 1;
			aButton.color = c;
			
			// After 0.1 s in this phase, sign-in is enabled on every frame. Only a sign-in or
			// PlayerSignedIn leaves phase 4.
			if (timer > .1f) GameManagerScript.SetEnableToSignIn();
			break;
			
		case 5:		
			c = blackness.GetComponent<Renderer>().material.color;
			// The prompt fades out in the first second, the small text from 1.5 s to 2.5 s and the
			// big text from 1.8 s to 2.8 s. The black overlay starts at 3.5 s and has reached
			// alpha 0.75 at the 5 s cut-off.
			c.a = Mathf.Clamp(timer-3.5f, 0, 2)/2;
			blackness.GetComponent<Renderer>().material.color = c;
			c = bigGUIText.color;
			c.a = 1-Mathf.Clamp(timer-1.8f,0,1);
			bigGUIText.color = c;
			c = smallGUIText.color;
			c.a = 1-Mathf.Clamp(timer-1.5f,0,1);
			smallGUIText.color = c;
			c = promptGUIText.color;
			c.a = 1-Mathf.Clamp(timer,0,1);
			promptGUIText.color = c;
			c = aButton.color;
			c.a = 0.5f*(1-Mathf.Clamp(timer,0,1));
			aButton.color = c;
		
			if (timer > 5) {
				timer = 0;
				phase = 6;
			}

			break;
			
		case 6:
			// Finish runs on every frame that the phase stays at 6.
			Finish();
			break;
	}

	// In developer mode the timer runs 50 times faster, so an 8 s phase lasts about 0.16 s.
	if (GameManagerScript.developermode){
		timer += Time.deltaTime*50;
	}
	else {
		timer += Time.deltaTime;
	}
}

public void PlayerSignedIn()
{
	// Jumps to the fade-out from any earlier phase without resetting the timer.
	if (phase<5) phase = 5;
}

/// <summary>
/// Returns true whenever sign-in is enabled, even outside phase 4, but only phase 4 restarts the
/// timer and moves to phase 5.
/// </summary>
public bool handleSignIn(Players.Player player)
{
	if(GameManagerScript.enableToSignIn){
		if (phase == 4){
			timer = 0;
			phase = 5;
		}
	   	return true;
	}
	else
	{
	   return false;
	}
}

/// <summary>
/// Covers the screen with the opaque black overlay and shows the loading object, then sets the
/// world-menu flag before the scene load.
/// </summary>
public void Finish(){
	Debug.Log("Execute finish...");	
	Color c = bigGUIText.color;
	c.a = 0;
	bigGUIText.color = c;
	c = smallGUIText.color;
	c.a = 0;
	smallGUIText.color = c;
	c = publisherName.color;
	c.a = 0;
	publisherName.color = c;
	c = companyName.color;
	c.a = 0;
	companyName.color = c;
	c = blackness.GetComponent<Renderer>().material.color;
	c.a = 1;
	blackness.GetComponent<Renderer>().material.color = c;
	
	loading.SetActive(true);
	
	
	GameManagerScript.toWorldMenu = true;
	Application.LoadLevel("loadUserData");
}	
}
