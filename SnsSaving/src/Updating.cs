using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SnsUtilities;
using FenmeRa;

public class Updating : MonoBehaviour
{
	//------------------------------------------------------------------------------------------
	/// <summary>
	/// Public
	/// </summary>
	//------------------------------------------------------------------------------------------
	public Animator		fadeAnimator;					//! フェード
	public Text			messageText;					//! テキスト
	public Text			timeText;						//! デバック
	public Text			versionText;					//! バージョン
	public Slider		singleSlider;					//! 単体ファイルDLスライダー
	public Slider		totalSlider;					//! 合計ファイルDLスライダー

	//------------------------------------------------------------------------------------------
	// MonoBehaviour フレームワーク

	/// <summary>
	/// Start
	/// </summary>
	private void Start()
	{
		GlobalScript.Instance.sceneFlow.CheckGlobalScript( false, false, false );

		// ロード時1回
		this.fadeAnimator.Play("Idle Out");
		this.fadeAnimator.SetTrigger("Start");

		this.timeText.text = string.Empty;
		this.versionText.text = string.Empty;

		GlobalScript.Instance.IsServerAccess = true;

		this.StartCoroutine("TimeCheck");
	}

	/// <summary>
	/// 時間チェック
	/// </summary>
	/// <returns></returns>
	private IEnumerator TimeCheck()
	{
		this.messageText.text = GlobalScript.Instance.GetMessage("CNS Requesting Server Time");
		this.singleSlider.gameObject.SetActive( false );
		this.totalSlider.gameObject.SetActive( false );

		yield return null;
		yield return this.StartCoroutine( GlobalScript.Instance.snsSuport.GetServerDate() );

		if ( GlobalScript.Instance.snsSuport.FinishFlag == false )
		{
			string tempMessage = GlobalScript.Instance.GetMessage("CNS Failed Server Time");
			GlobalScript.Instance.globalMessageUI.First();
			
			yield return StartCoroutine( GlobalScript.Instance.globalMessageUI.MessageAndTouch( tempMessage ) );
			
			GlobalScript.Instance.globalMessageUI.Off();
			this.messageText.text = GlobalScript.Instance.GetMessage("CNS To Reconnecting");
			yield return new WaitForSeconds( 5.0f );
			this.StartCoroutine("TimeCheck");
			yield break;
		}

		this.messageText.text = string.Empty;
		this.timeText.text = "Sec " + Mathf.Round( ( float )( System.DateTime.UtcNow - GlobalScript.Instance.snsSuport.maintenanceUtilities.serverDateTime ).TotalSeconds );
		yield return null;

		this.StartCoroutine("MaintenanceCheck");
	}

	/// <summary>
	/// メンテナンス判定
	/// </summary>
	/// <returns></returns>
	private IEnumerator MaintenanceCheck()
	{
		this.messageText.text = GlobalScript.Instance.GetMessage("CNS Requesting Server Maintenance");
		this.singleSlider.gameObject.SetActive( false );
		this.totalSlider.gameObject.SetActive( false );

		yield return null;
		yield return this.StartCoroutine( GlobalScript.Instance.snsSuport.GetMaintenance() );

		if ( GlobalScript.Instance.snsSuport.FinishFlag == false )
		{
			// メンテナンス中の場合のみメンテナンス期間を表示する
			SnsUtilities.SnsException exception = GlobalScript.Instance.snsSuport.exception as SnsUtilities.SnsException;
			if ( exception != null && exception.status == SnsUtilities.SnsException.Status.MaintenanceException )
			{
				string tempMessage = GlobalScript.Instance.GetMessage("CNS Server Maintenance Now");
				tempMessage = string.Format( tempMessage, GlobalScript.Instance.snsSuport.maintenanceStartTime.ToLocalTime().ToString( "g" ), GlobalScript.Instance.snsSuport.maintenanceEndTime.ToLocalTime().ToString( "g" ) );
				GlobalScript.Instance.globalMessageUI.First();
				
				
				// GMモードならtouch
				// GMモードでないなら無限ループ
				if ( Infomation.IsGMMode == false )
				{
					GlobalScript.Instance.globalMessageUI.MessageOnly( tempMessage, true );
					yield break;
				}
				
				yield return StartCoroutine( GlobalScript.Instance.globalMessageUI.MessageAndTouch( tempMessage ) );
				
				GlobalScript.Instance.globalMessageUI.Off();
			}
			else
			{
				string tempMessage = GlobalScript.Instance.GetMessage("CNS Failed Server Maintenance");
				GlobalScript.Instance.globalMessageUI.First();
				
				yield return StartCoroutine( GlobalScript.Instance.globalMessageUI.MessageAndTouch( tempMessage ) );
				
				GlobalScript.Instance.globalMessageUI.Off();
				this.messageText.text = GlobalScript.Instance.GetMessage("CNS To Reconnecting");
				yield return new WaitForSeconds( 5.0f );
				this.StartCoroutine("MaintenanceCheck");
				yield break;
			}
		}

		this.messageText.text = string.Empty;
		yield return null;
		
		this.StartCoroutine("GetVersioning");
	}

	/// <summary>
	/// バージョン確認
	/// </summary>
	/// <returns></returns>
	private IEnumerator GetVersioning()
	{
		#if UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_WSA_10_0 || UNITY_WP8
		yield return 0;
		#endif
		
		yield return this.StartCoroutine( GlobalScript.Instance.snsSuport.GetVersioning() );
		
		if ( GlobalScript.Instance.snsSuport.FinishFlag == false )
		{
			string tempMessage = GlobalScript.Instance.GetMessage("CNS Failed Get Versioning");
			GlobalScript.Instance.globalMessageUI.First();
			
			yield return StartCoroutine( GlobalScript.Instance.globalMessageUI.MessageAndTouch( tempMessage ) );
			
			GlobalScript.Instance.globalMessageUI.Off();
			this.messageText.text = GlobalScript.Instance.GetMessage("CNS To Reconnecting");
			yield return new WaitForSeconds( 5.0f );
			this.StartCoroutine("GetVersioning");
		}	
		else
		{
			bool needVersionUp = false;
			try
			{
				string[] currentVersions = GlobalScript.Instance.GetVersioning().Split( '.' );
				string[] serverVersions = GlobalScript.Instance.snsSuport.CurrentVersion.Versioning.Split( '.' );
				if ( currentVersions[ 0 ] != serverVersions[ 0 ] || currentVersions[ 1 ] != serverVersions[ 1 ] || currentVersions[ 2 ] != serverVersions[ 2 ] )
				{
					needVersionUp = true;
				}
			}
			catch
			{
				needVersionUp = true;
			}
			
			if ( needVersionUp == true )
			{
				string tempMessage = GlobalScript.Instance.GetMessage("CNS Need VersionUp");
				GlobalScript.Instance.globalMessageUI.First();
				GlobalScript.Instance.globalMessageUI.MessageOnly( tempMessage, true );
				yield return new WaitForSeconds( 1.0f );
				GlobalScript.Instance.StoreWindow( true );
				
				yield break;
			}

			this.messageText.text = string.Empty;
			this.versionText.text = "Version (" + GlobalScript.Instance.snsSuport.CurrentVersion.Versioning + ")";
			GlobalScript.Instance.SetVersioning(GlobalScript.Instance.snsSuport.CurrentVersion.Versioning);
			
			yield return null;
			this.StartCoroutine("FileDownloder");
		}
	}

	/// <summary>
	/// ファイル更新
	/// </summary>
	/// <returns></returns>
	private IEnumerator FileDownloder()
	{
		this.messageText.text = GlobalScript.Instance.GetMessage("CNS Requesting Game Data");
		yield return null;

		// サーバーのgamedataと同じ内容にする(最新のファイルは飛ばし、サーバーに無いファイルは消す)
		UpdaterUtilities updater = new UpdaterUtilities( SnsSuport.GetGamedataPath(), GlobalScript.Instance.snsSuport.ServerIndex, true );
		bool success = updater.DownloadFileListInfoStart();
		while ( updater.IsRunning )
		{
			yield return null;
		}
		success = success && updater.IsSuccess && updater.GetLocalFileListInfoStart();
		while ( updater.IsRunning )
		{
			yield return null;
		}
		success = success && updater.IsSuccess;
		if ( success )
		{
			UpdaterUtilities.FileListInfo[] files = updater.CurrentFileListInfo;
			this.singleSlider.gameObject.SetActive( true );
			this.totalSlider.gameObject.SetActive( true );
			for ( int i = 0; success && i < files.Length; i++ )
			{
				this.totalSlider.value = ( float )i / files.Length;
				this.singleSlider.value = 0.0f;
				success = updater.AlreadyLocalFileStart( files[ i ] );
				while ( updater.IsRunning )
				{
					yield return null;
				}
				success = success && updater.IsSuccess;
				if ( !success || updater.ResultFlag )
				{
					continue;
				}
				success = updater.DownloadFileStart( files[ i ] );
				while ( updater.IsRunning )
				{
					// 0-1:受信 2:MD5確認 3:保存
					this.singleSlider.value = updater.ProgressValue / 3.0f;
					yield return null;
				}
				success = success && updater.IsSuccess;
			}
			this.totalSlider.value = 1.0f;
			success = success && updater.DeleteUnnecessityLocalFileStart();
			while ( updater.IsRunning )
			{
				yield return null;
			}
			success = success && updater.IsSuccess;
		}
		this.singleSlider.gameObject.SetActive( false );
		this.totalSlider.gameObject.SetActive( false );

		if ( success == false )
		{
			string tempMessage = GlobalScript.Instance.GetMessage("CNS Failed Game Data");
			GlobalScript.Instance.globalMessageUI.First();

			yield return StartCoroutine( GlobalScript.Instance.globalMessageUI.MessageAndTouch( tempMessage ) );

			GlobalScript.Instance.globalMessageUI.Off();
			this.messageText.text = GlobalScript.Instance.GetMessage("CNS To Reconnecting");
			yield return new WaitForSeconds( 5.0f );
			this.StartCoroutine("FileDownloder");
			yield break;
		}

		this.messageText.text = string.Empty;
		yield return null;

		GlobalScript.Instance.IsServerAccess = false;
		this.fadeAnimator.SetTrigger( "Start" );

	}

	//------------------------------------------------------------------------------------------
	/// <summary>
	/// Update
	/// </summary>
	//------------------------------------------------------------------------------------------
	private void Update()
	{
		// フェード中にタッチでスキップ
		AnimatorStateInfo currentState = fadeAnimator.GetCurrentAnimatorStateInfo( 0 );
		if( currentState.IsName( "LogoFade" ) )
		{
			if( currentState.normalizedTime >= 1.0f )
			{
				GlobalScript.Instance.sceneFlow.GoTo(SceneFlow.State.Title);
			}
			else if( currentState.normalizedTime >= 0.01f )
			{
				if( Input.touchCount > 0 && Input.touches[ 0 ].phase == TouchPhase.Ended )
				{
					fadeAnimator.Update( 10f );
				}
			}
		}
	}
}
