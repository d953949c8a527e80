/*
 * Tags each button with its array index and sends its value changes to LoadTrack, which turns that
 * index into a scene name and loads it one frame later through the game context.
 */
using UnityEngine;
using System.Collections;

public class MapMenu : MonoBehaviour {
	public UIActionBtn[]			ButtonArray;
	// Use this for initialization
	void Start () {
		for(int i=0,l=ButtonArray.Length;i<l;i++){
			UIActionBtn btn = ButtonArray[i];
			btn.data = i;
			btn.SetValueChangedDelegate(new EZValueChangedDelegate(LoadTrack));
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void LoadTrack(IUIObject obj){
		UIActionBtn _btn = (UIActionBtn)obj;
		int _data = (int)_btn.data;
		string _level = string.Empty;
		switch(_data){
			// Index 0 and any index above 2 load the editor scene.
			case 0:
			default:
				_level = "kev_editor";
				break;
			case 1:
				_level = "track_03";
				break;
			case 2:
				_level = "track_04";
				break;
		}
		
		StartCoroutine(LoadLevel(_level));
	}
	
	protected IEnumerator LoadLevel (string scenename) {
		yield return null;
		GameSingleton.Instance.context.Application_LoadLevel(scenename);
	}
}
