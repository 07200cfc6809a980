/*
 * Runs client–server exchanges as Unity coroutines. Each public IEnumerator clears FinishFlag and
 * exception, asks a helper object to start a request, and yields one frame at a time while that
 * helper reports IsRunning. It then either copies the helper's exception or sets FinishFlag.
 * Callers run a coroutine to its end and read FinishFlag, exception and the result members
 * afterwards; every coroutine shares those two fields, so running two at once lets each overwrite
 * the other's outcome. Login comes first: ServerLogin or ServerLoginRegister creates
 * loginUtilities, the userin calls need it, and the save data calls build savedataUtilities from
 * its CommonId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SnsSaving;
using SnsUtilities;
using Newtonsoft.Json;

//****************************************************************************
//SNS通信によるサーバーとのデータ送受信を管理する
//****************************************************************************
public class SnsSuport
{
    /// <summary>
    /// Passed unchanged to every helper this class constructs.
    /// </summary>
    public int ServerIndex;
    /// <summary>
    /// Created once in the constructor, but the maintenance coroutines read
    /// GlobalScript.Instance.snsSuport.maintenanceUtilities, which is this field only when this
    /// object is that global instance.
    /// </summary>
    public readonly MaintenanceUtilities maintenanceUtilities;
    /// <summary>
    /// Replaced on every ServerLogin call; ServerLoginRegister reuses it when it is already set.
    /// </summary>
    public LoginUtilities loginUtilities;
    /// <summary>
    /// Rebuilt by ServerUserin and ServerUserinRegister; the money, policy and last-date calls
    /// reuse it.
    /// </summary>
    public UserinUtilities userinUtilities;
    /// <summary>
    /// Created lazily from loginUtilities.CommonId by the first save data call and then kept, so a
    /// later login with another CommonId does not change it.
    /// </summary>
    public SaveDataUtilities savedataUtilities;
    public NewsUtilities newsUtilities;

    public readonly AssetBundleHelper assetBundleHelper;
    /// <summary>
    /// Set false at the start of each coroutine and true only when one ends successfully.
    /// </summary>
    public bool FinishFlag;     //サーバーとの通信が完了した信号
    /// <summary>
    /// Set by the userin coroutines on success and never cleared in this class.
    /// </summary>
    public bool loginedFlag;    //ログイン操作が完了した信号
    /// <summary>
    /// Null while a coroutine runs and after success; after a failure it holds either a StartError
    /// SnsException or the helper's own exception.
    /// </summary>
    public Exception exception; //通信時のエラー情報

    /// <summary>
    /// Set only when GetMaintenance finds a window containing the server time; otherwise both keep
    /// their earlier values.
    /// </summary>
    public DateTime maintenanceStartTime;       //メンテナンス開始時刻
    public DateTime maintenanceEndTime;         //メンテナンス終了時刻

    /// <summary>
    /// Cleared to null at the start of each save data coroutine, so it reflects only the latest
    /// call.
    /// </summary>
    public SnsSaveData snsSaveData;             //サーバーのセーブデータ

    /// <summary>
    /// The login, userin and save data helpers are not created here; they stay null until the
    /// matching coroutines run.
    /// </summary>
    public SnsSuport(int targetServerIndex)
    {
        ServerIndex = targetServerIndex;
        maintenanceUtilities = new MaintenanceUtilities(ServerIndex);
        assetBundleHelper = new AssetBundleHelper();
    }

    public List<MaintenanceUtilities.MaintenanceInfo> MaintenanceList { get; set; }     //メンテナンス情報一覧
    /// <summary>
    /// Server time minus local UTC; adding it to DateTime.UtcNow estimates server time. Example:
    /// server 12:00:05 against local 12:00:00 gives +5 seconds.
    /// </summary>
    public TimeSpan LocalToServerTimeSpan { get; set; }                                 //端末とサーバーの時差
    /// <summary>
    /// Updated only when GetVersioning succeeds.
    /// </summary>
    public MaintenanceUtilities.VersionInfo CurrentVersion { get; set; }                //現在のデータバージョン
    /// <summary>
    /// Returns the gamedata folder under persistentDataPath, creating it when missing. It returns
    /// an empty string if the base folder is absent or the folder still does not exist after
    /// creation, so callers must check for empty before combining paths.
    /// </summary>
    public static string GetGamedataPath()
    {
        if (!Directory.Exists(Application.persistentDataPath))
        {
            return string.Empty;
        }
        string targetPath = Path.Combine(Application.persistentDataPath, "gamedata");
        if (!Directory.Exists(targetPath))
        {
            Directory.CreateDirectory(targetPath);
        }
        if (!Directory.Exists(targetPath))
        {
            return string.Empty;
        }
        return targetPath;
    }

    //サーバー日時を取得する
    public IEnumerator GetServerDate()
    {
        FinishFlag = false;
        exception = null;
        // Any result lands in the global instance's helper, not necessarily in this object's
        // field.
        var targetMaintenance = GlobalScript.Instance.snsSuport.maintenanceUtilities;
        // A false return means the request never started, and no frames are waited.
        if (!targetMaintenance.GetServerDateStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        // Polls once per frame with no timeout here, so it waits for as long as IsRunning stays
        // true.
        while (targetMaintenance.IsRunning)
        {
            yield return 0;
        }
        // A failure hands over the helper's own exception, keeping its details instead of a
        // StartError.
        if (targetMaintenance.IsFailed)
        {
            exception = targetMaintenance.exception;
            yield break;
        }
        FinishFlag = true;
    }

    //サーバーのメンテナンス情報を取得する
    public IEnumerator GetMaintenance()
    {
        FinishFlag = false;
        exception = null;
        var targetMaintenance = GlobalScript.Instance.snsSuport.maintenanceUtilities;
        if (!targetMaintenance.GetMaintenanceListStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (targetMaintenance.IsRunning)
        {
            yield return 0;
        }
        if (targetMaintenance.IsFailed)
        {
            exception = targetMaintenance.exception;
            yield break;
        }

        //サーバーとの時差を保持する
        LocalToServerTimeSpan = targetMaintenance.serverDateTime - System.DateTime.UtcNow;

        // Replaced only after a successful request, so start or request failures leave the
        // previous list in place.
        MaintenanceList = new List<MaintenanceUtilities.MaintenanceInfo>();
        foreach (var wkInfo in targetMaintenance.MaintenanceList)
        {
            // Only a server time strictly after EndDate counts as ended. Example: EndDate 10:00
            // and server 10:00 keeps the entry, and it can still count as current.
            if (GlobalScript.Instance.snsSuport.maintenanceUtilities.serverDateTime > wkInfo.EndDate)
            {
                //終了済みのメンテナンス情報は登録しない
                continue;
            }
            MaintenanceList.Add(wkInfo);
            // Only a server time strictly before StartDate counts as upcoming. Example: Start
            // 09:00, End 11:00 and server 10:00 passes both checks and raises the maintenance
            // error.
            if (GlobalScript.Instance.snsSuport.maintenanceUtilities.serverDateTime < wkInfo.StartDate)
            {
                //開始前のメンテナンス情報は保持するが例外は発生させない
                continue;
            }

            //メンテナンス中なので
            maintenanceStartTime = wkInfo.StartDate;
            // At this point the list holds this active entry plus any entries added before it.
            maintenanceEndTime = wkInfo.EndDate;
            // Ends with FinishFlag false and a MaintenanceException carrying the server's
            // message. Later entries are not examined.
            exception = new SnsException(SnsException.Status.MaintenanceException, wkInfo.Message);
            yield break;
        }
        FinishFlag = true;
    }

    //現在のデータバージョンを取得する
    public IEnumerator GetVersioning()
    {
        FinishFlag = false;
        exception = null;
        var targetMaintenance = GlobalScript.Instance.snsSuport.maintenanceUtilities;
        // Uses the global helper like the other maintenance coroutines; CurrentVersion is copied
        // only after the request succeeds.
        if (!targetMaintenance.DownloadCurrentVersionInfoStart("Public"))
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (targetMaintenance.IsRunning)
        {
            yield return 0;
        }
        if (targetMaintenance.IsFailed)
        {
            exception = targetMaintenance.exception;
            yield break;
        }

        //取得できた現在のバージョン情報を保持する
        CurrentVersion = targetMaintenance.CurrentVersion;

        FinishFlag = true;
    }

    //サーバー側にログインまたはアカウントを作成・ログインする
    public IEnumerator ServerLogin(string loginId)
    {
        FinishFlag = false;
        exception = null;
        // A new LoginUtilities replaces any previous one on every call, so earlier UserId and
        // CommonId values are dropped.
        loginUtilities = new LoginUtilities(ServerIndex, loginId);
        if (!loginUtilities.LoginStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (loginUtilities.IsRunning)
        {
            yield return 0;
        }
        if (loginUtilities.IsFailed)
        {
            exception = loginUtilities.exception;
            yield break;
        }
        FinishFlag = true;
    }

    //サーバー側にアカウントを作成・ログインする
    public IEnumerator ServerLoginRegister(string loginId)
    {
        FinishFlag = false;
        exception = null;
        // An existing loginUtilities is reused and loginId is then ignored; only a null one is
        // built from loginId.
        if (loginUtilities == null)
        {
            loginUtilities = new LoginUtilities(ServerIndex, loginId);
        }
        if (!loginUtilities.RegisterStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (loginUtilities.IsRunning)
        {
            yield return 0;
        }
        if (loginUtilities.IsFailed)
        {
            exception = loginUtilities.exception;
            yield break;
        }
        FinishFlag = true;
    }

    //サーバー側にログインする
    public IEnumerator ServerUserin()
    {
        FinishFlag = false;
        exception = null;
        // Needs a prior ServerLogin or ServerLoginRegister; without one it fails with StartError
        // before any request is made.
        if (loginUtilities == null)
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        // Takes loginUtilities' UserId and CommonId as they are now, and replaces any earlier
        // userin helper.
        userinUtilities = new UserinUtilities(ServerIndex, loginUtilities.UserId, loginUtilities.CommonId);
        if (!userinUtilities.LoginStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (userinUtilities.IsRunning)
        {
            yield return 0;
        }
        if (userinUtilities.IsFailed)
        {
            exception = userinUtilities.exception;
            yield break;
        }
        FinishFlag = true;
        // loginedFlag is raised only after success, right after FinishFlag.
        loginedFlag = true;
    }

    //サーバー側にログインそして初回ログインを報告する
    public IEnumerator ServerUserinRegister()
    {
        FinishFlag = false;
        exception = null;
        if (loginUtilities == null)
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        // Same as ServerUserin except that it calls RegisterStart on the new helper.
        userinUtilities = new UserinUtilities(ServerIndex, loginUtilities.UserId, loginUtilities.CommonId);
        if (!userinUtilities.RegisterStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (userinUtilities.IsRunning)
        {
            yield return 0;
        }
        if (userinUtilities.IsFailed)
        {
            exception = userinUtilities.exception;
            yield break;
        }
        FinishFlag = true;
        loginedFlag = true;
    }

    //サーバー側にお金の増減結果を報告する
    public IEnumerator ServerUserinAddMoney(int money, int addMoney, string purpose)
    {
        FinishFlag = false;
        exception = null;
        // Both helpers must exist, which means a userin coroutine has already run; that same
        // userinUtilities instance carries this request.
        if (loginUtilities == null || userinUtilities == null)
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        // money, addMoney and purpose are passed through unchanged; their values are not checked
        // here.
        if (!userinUtilities.AddMoneyStart(money, addMoney, purpose))
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (userinUtilities.IsRunning)
        {
            yield return 0;
        }
        if (userinUtilities.IsFailed)
        {
            exception = userinUtilities.exception;
            yield break;
        }
        FinishFlag = true;
    }

    //サーバー側にプライバシーポリシー同意結果を送信する
    public IEnumerator ServerUserinAddPolicy(bool policy)
    {
        FinishFlag = false;
        exception = null;
        if (loginUtilities == null || userinUtilities == null)
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        // The policy flag is sent as given, whether true or false.
        if (!userinUtilities.AddPolicyStart(policy))
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (userinUtilities.IsRunning)
        {
            yield return 0;
        }
        if (userinUtilities.IsFailed)
        {
            exception = userinUtilities.exception;
            yield break;
        }
        FinishFlag = true;
    }

    //サーバー側に最後の利用日を登録する
    public IEnumerator ServerUserinLastDate()
    {
        FinishFlag = false;
        exception = null;
        if (loginUtilities == null || userinUtilities == null)
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        if (!userinUtilities.LastDateStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (userinUtilities.IsRunning)
        {
            yield return 0;
        }
        if (userinUtilities.IsFailed)
        {
            exception = userinUtilities.exception;
            yield break;
        }
        FinishFlag = true;
    }

    //サーバー側にセーブデータがあるかどうかを確認する
    public IEnumerator ExistSaveData()
    {
        FinishFlag = false;
        exception = null;
        // Cleared first, so a failure or an empty reply leaves it null.
        snsSaveData = null;
        // Built once from the CommonId current at that moment and reused by later save data calls.
        if (savedataUtilities == null)
        {
            if (loginUtilities == null)
            {
                exception = new SnsException(SnsException.Status.StartError);
                yield break;
            }
            savedataUtilities = new SaveDataUtilities(ServerIndex, loginUtilities.CommonId);
        }
        if (!savedataUtilities.ExistSaveDataStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (savedataUtilities.IsRunning)
        {
            yield return 0;
        }
        if (savedataUtilities.IsFailed)
        {
            exception = savedataUtilities.exception;
            yield break;
        }

        //JsonをSnsSaveDataに変換する
        if (!string.IsNullOrEmpty(savedataUtilities.resultSelearized))
        {
            // The reply is read as a wrapper with a Documents list; only the first entry is kept
            // and any others are ignored.
            var wkResults = JsonConvert.DeserializeObject<RecivieDatasInfo>(savedataUtilities.resultSelearized);
            // No reply, a null result or zero documents all end with FinishFlag true and
            // snsSaveData null, so success with a null snsSaveData means no document came back.
            if (wkResults != null && wkResults.Documents != null && wkResults.Documents.Count > 0)
            {
                snsSaveData = wkResults.Documents[0];
            }
        }

        FinishFlag = true;
    }

    //サーバーからセーブデータを取得する
    public IEnumerator GetSaveData()
    {
        FinishFlag = false;
        exception = null;
        snsSaveData = null;
        if (savedataUtilities == null)
        {
            if (loginUtilities == null)
            {
                exception = new SnsException(SnsException.Status.StartError);
                yield break;
            }
            savedataUtilities = new SaveDataUtilities(ServerIndex, loginUtilities.CommonId);
        }
        if (!savedataUtilities.GetSaveDataStart())
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (savedataUtilities.IsRunning)
        {
            yield return 0;
        }
        if (savedataUtilities.IsFailed)
        {
            exception = savedataUtilities.exception;
            yield break;
        }

        //JsonをSnsSaveDataに変換する
        if (!string.IsNullOrEmpty(savedataUtilities.resultSelearized))
        {
            // Unlike ExistSaveData, this reply is read as a single SnsSaveData rather than a
            // Documents wrapper; an empty reply still ends in success with null.
            snsSaveData = JsonConvert.DeserializeObject<SnsSaveData>(savedataUtilities.resultSelearized);
        }

        FinishFlag = true;
    }

    //サーバーにセーブデータを送信する
    public IEnumerator SetSaveData(SnsSaveData targetSaveData)
    {
        FinishFlag = false;
        exception = null;
        snsSaveData = null;
        // A null argument ends at once with FinishFlag false and exception null, so callers see
        // neither success nor an exception.
        if (targetSaveData == null)
        {
            yield break;
        }
        if (savedataUtilities == null)
        {
            if (loginUtilities == null)
            {
                exception = new SnsException(SnsException.Status.StartError);
                yield break;
            }
            savedataUtilities = new SaveDataUtilities(ServerIndex, loginUtilities.CommonId);
        }

        //共通IDをセットしておく
        targetSaveData.id = loginUtilities.CommonId;

        //SnsSaveDataからJsonに変換する
        var destinationDatabuffer = JsonConvert.SerializeObject(targetSaveData);

        // The JSON sent here already carries the CommonId written into the caller's own object
        // above, so the caller sees that change too.
        if (!savedataUtilities.SetSaveDataStart(destinationDatabuffer))
        {
            exception = new SnsException(SnsException.Status.StartError);
            yield break;
        }
        while (savedataUtilities.IsRunning)
        {
            yield return 0;
        }
        if (savedataUtilities.IsFailed)
        {
            exception = savedataUtilities.exception;
            yield break;
        }
        // The server's reply replaces snsSaveData; an empty reply leaves it null yet still ends in
        // success.
        if (!string.IsNullOrEmpty(savedataUtilities.resultSelearized))
        {
            snsSaveData = JsonConvert.DeserializeObject<SnsSaveData>(savedataUtilities.resultSelearized);
            // Language is read back through GlobalScript.Instance.snsSuport, which holds the reply
            // just stored only when this object is that global instance; PlayerPrefs is updated
            // only when a reply came back.
            PlayerPrefs.SetInt("BintLanguage", GlobalScript.Instance.snsSuport.snsSaveData.Language);
        }

        FinishFlag = true;
    }
}
