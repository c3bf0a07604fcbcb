using UnityEngine;
using System.Collections;

public class SfStandardDialog : MonoBehaviour
{
	public delegate void DialogEvent();
	
	public enum DialogType
	{
		YesNo
	}
	
	public enum DialogShowMode
	{
		Manual,
		Start,
		OnClick,
		AppResume
	}
	
	public DialogType dialogType;
	public DialogShowMode dialogShowMode;
	
	public string title;
	public string description;
	
	public event DialogEvent OnConfirm;
	public event DialogEvent OnCancel;
	
	private bool fireConfirm = false;
	private bool fireCancel = false;
	
	private bool processSelection = false;
	
	public bool destroyWhenDone = true;

	public string txtYes = "Yes";
	public string txtNo = "No";
	
	public static void QuickShowDialogYesNo(string title, string description, string txtYes, string txtNo, DialogEvent confirmEvent, DialogEvent cancelEvent)
	{
		GameObject g = new GameObject("sf.temp.dialog");
		SfStandardDialog dialog = g.AddComponent<SfStandardDialog>();
		dialog.title = title;
		dialog.description = description;
		dialog.txtYes = txtYes;
		dialog.txtNo = txtNo;
		dialog.dialogType = DialogType.YesNo;
		dialog.destroyWhenDone = true;
		
		if (confirmEvent != null)
			dialog.OnConfirm += confirmEvent;
		
		if (cancelEvent != null)
			dialog.OnCancel += cancelEvent;
		
		dialog.ShowDialog();
	}
	
	void Start ()
	{
		
		if (dialogShowMode == DialogShowMode.Start)
		{
			ShowDialog();
		}
	}
	
	void Update ()
	{
		if (!processSelection)
		{
			if (fireConfirm)
			{
				processSelection = true;
				StartCoroutine(DoConfirm());
			}
		    else if (fireCancel)
			{
				processSelection = true;
				StartCoroutine(DoCancel());
			}	
		}
	}
	
	public void ShowDialog()
	{
		#if UNITY_ANDROID
		EtceteraAndroid.showAlert(title, description,  txtYes , txtNo);
		#endif
	}
	
	
	public void OnApplicationPause(bool pause)
	{
		if (!pause)
		{
			if (dialogShowMode == DialogShowMode.AppResume)
			{
				ShowDialog();
			}
		}
	}
	
	private void SelectionDone()
	{
		fireConfirm = fireCancel = processSelection = false;
		if (destroyWhenDone)
		{
            #if UNITY_ANDROID
            Destroy(this.gameObject);
            #endif
		}
	}
	
	private IEnumerator DoConfirm()
	{
		yield return new WaitForSeconds(0.5f);
		
		SendMessage("SfDialogConfirm", SendMessageOptions.DontRequireReceiver);
		if (OnConfirm != null)
			OnConfirm();

		SelectionDone();
	}
	
	private IEnumerator DoCancel()
	{
		yield return new WaitForSeconds(0.5f);
		
		SendMessage("SfDialogCancel", SendMessageOptions.DontRequireReceiver);
		if (OnCancel != null)
			OnCancel();
		SelectionDone();
	}
	
	void OnEnable()
	{
        #if UNITY_ANDROID
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += alertCancelledEvent;
        #endif
    }
	
	
	void OnDisable()
	{
        #if UNITY_ANDROID
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= alertCancelledEvent;
        #endif
    }
	
	
    #region Events
    void alertButtonClickedEvent( string positiveButton ) 
	{
		if (positiveButton == txtYes)
		{
			fireConfirm = true;
		}
		else if (positiveButton == txtNo)
		{
			fireCancel = true;
		}
		
	}

	void alertCancelledEvent()
	{
		fireCancel = true;
	}
    #endregion
}
