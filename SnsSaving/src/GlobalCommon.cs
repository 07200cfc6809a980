/*
 * Keeps a shared UI object alive across scene loads: a message panel, turned off on wake, and a
 * loading overlay. Static helpers find it by name and do nothing when it is missing.
 */
using UnityEngine;

public class GlobalCommon : MonoBehaviour {
  public GlobalMessageUI globalMessageUI;
  public GameObject loadingObject;
  // Use this for initialization
  void Awake () {
    DontDestroyOnLoad(gameObject);

    this.globalMessageUI.Off();
  }

  public GlobalMessageUI GetGlobalMessageUI(){
    return this.globalMessageUI;
  }

  void LocalShowLoading(){
    this.loadingObject.SetActive(true);
  }

  void LocalHideLoading(){
    this.loadingObject.SetActive(false);
  }

  /// <summary>
  /// The object is searched for by name on each call, so if it is not found, ShowLoading and
  /// HideLoading do nothing.
  /// </summary>
  public static GlobalCommon GetGlobalCommon(){
    GameObject go = GameObject.Find("GlobalCommonUI");
    if(go){
      return go.GetComponent<GlobalCommon>();
    }
    return null;
  }
    
  public static void ShowLoading(){
    GlobalCommon gc = GlobalCommon.GetGlobalCommon();
    if(gc!=null){
      gc.LocalShowLoading();
    }
  }

  public static void HideLoading(){
    GlobalCommon gc = GlobalCommon.GetGlobalCommon();
    if(gc!=null){
      gc.LocalHideLoading();
    }
  }
}
