/*
 * One shared game state object, built lazily. Its constructor reads Settings.json and
 * Messages.json, creates SnsSuport for the configured server and gives the player default gear.
 * Instance then restores the language and saved progress from PlayerPrefs. It also answers
 * localized messages, the version string and the store link, and Save writes state back. The
 * message UI is looked up on each access rather than kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using SnsSaving;
using Newtonsoft.Json;

//****************************************************************************
//ゲーム全体で共有する状態・設定・メッセージを管理する
//****************************************************************************
public class GlobalScript
{
    private class Settings
    {
        public int ServerIndex { get; set; }
        public string Version { get; set; }
        public string StoreUrl { get; set; }
    }

    private static GlobalScript instance;
    /// <summary>
    /// Made on first use; the saved record in PlayerPrefs is read back right after.
    /// </summary>
    public static GlobalScript Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GlobalScript();
                // Load runs after instance is set, so any code reached from it that reads Instance
                // gets this object instead of building a second one.
                instance.Load();
            }
            return instance;
        }
    }

    public SnsSuport snsSuport;
    public readonly SceneFlow sceneFlow = new SceneFlow();
    public PersonalInfo personalInfo = new PersonalInfo();
    public MatchInfo matchInfo = new MatchInfo();
    public StarReward starReward = new StarReward();

    public bool IsSound = true;
    public bool IsMusic = true;
    public bool IsReplay = true;
    public SystemLanguage Language = SystemLanguage.English;
    public int SelectionCharactorIndex;
    public int SelectionHomeIndex;
    public bool IsServerAccess;                 //サーバーと通信中

    private readonly Settings settings;
    /// <summary>
    /// The outer key is the message key; the inner key is a SystemLanguage name such as "English".
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> messages;
    private string versioning;

    /// <summary>
    /// The message UI is the one that GlobalCommon holds; null while no GlobalCommonUI exists.
    /// </summary>
    public GlobalMessageUI globalMessageUI
    {
        get
        {
            GlobalCommon gc = GlobalCommon.GetGlobalCommon();
            return gc != null ? gc.GetGlobalMessageUI() : null;
        }
    }

    private GlobalScript()
    {
        settings = LoadResource<Settings>("Settings.json");
        messages = LoadResource<Dictionary<string, Dictionary<string, string>>>("Messages.json");
        versioning = settings.Version;
        snsSuport = new SnsSuport(settings.ServerIndex);
        personalInfo.SetDefault();
    }

    /// <summary>
    /// Reads a data file that ships in the Resources folder beside the game's assembly.
    /// </summary>
    public static T LoadResource<T>(string fileName)
    {
        // A missing file throws from File.ReadAllText. A file holding only null returns null.
        return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", fileName)));
    }

    //言語に合わせたメッセージ。その言語の文が無ければ英語、キーが無ければキーそのもの
    public string GetMessage(string key)
    {
        Dictionary<string, string> texts;
        if (!messages.TryGetValue(key, out texts))
        {
            return key;
        }
        string text;
        // Example: key "Retry" with only {"English":"Retry?"} under French misses here and returns
        // "Retry?".
        if (texts.TryGetValue(Language.ToString(), out text))
        {
            return text;
        }
        return texts.TryGetValue(SystemLanguage.English.ToString(), out text) ? text : key;
    }

    //ゲームのバージョン。サーバーのバージョンが記録されるまではゲーム自身のもの
    public string GetVersioning()
    {
        return versioning;
    }

    public void SetVersioning(string serverVersioning)
    {
        versioning = serverVersioning;
    }

    //ストアのページを開く
    public void StoreWindow(bool versionUp)
    {
        Application.OpenURL(settings.StoreUrl);
    }

    public static bool IsAndroidBackKey()
    {
        return Input.GetKeyDown(KeyCode.Escape);
    }

    /// <summary>
    /// Keeps the personal record (the save document's form) and the settings in PlayerPrefs.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.SetString("SaveData", JsonConvert.SerializeObject(SnsSaveData.ConvertLocalToServer()));
        // The language is stored as its enum number.
        PlayerPrefs.SetInt("BintLanguage", (int)Language);
        PlayerPrefs.Save();
    }

    private void Load()
    {
        // The current Language is the default, and the language is restored even when no save
        // record exists.
        Language = (SystemLanguage)PlayerPrefs.GetInt("BintLanguage", (int)Language);
        if (!PlayerPrefs.HasKey("SaveData"))
        {
            return;
        }
        // The record is read in SnsSaveData's form and applied back through ReflectToLocal, the
        // reverse of what Save writes.
        var saveData = JsonConvert.DeserializeObject<SnsSaveData>(PlayerPrefs.GetString("SaveData"));
        saveData.ReflectToLocal();
    }
}
