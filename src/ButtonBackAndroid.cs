/*
 * Registers this object's UIButton with the scene's ButtonBackAndroidCtrl one frame-end after each
 * enable, and removes it from that list on disable.
 */
using UnityEngine;
using System.Collections;

public class ButtonBackAndroid : MonoBehaviour {
	
	private ButtonBackAndroidCtrl ctrl;
	private UIButton button;
	
	void Awake()
	{
		ctrl = FindObjectOfType<ButtonBackAndroidCtrl>();
		button = GetComponent<UIButton>();
	}
	
	void OnEnable()
	{
        StartCoroutine(AddButtonToList());
	}

    IEnumerator AddButtonToList()
    {
        yield return new WaitForEndOfFrame();
        ctrl.AddButtonToList(button);
    }
	
	void OnDisable()
	{
		ctrl.RemoveFromList(button);
	}
}
