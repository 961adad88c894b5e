/*
 * Saves and restores in PlayerPrefs the settings, kept by SaveSys, and the player's progress, kept
 * by Save as a Base64 byte stream plus JSON. Load reads them back at boot and then applies the
 * language and the sound mutes; ResetData replaces the progress with new objects and saves them,
 * leaving the settings keys untouched.
 */
using System;
using System.Collections.Generic;
using Lib.Sound;
using LitJson;
using NetworkLib;
using UnityEngine;
using VALRAVIO.Data;

namespace Lib
{
    /// <summary>
    /// セーブデータ (PlayerPrefs) : 設定 (SaveSys) とプレイヤーデータ (Save)
    /// </summary>
    public static class DataManager
    {
        /// <summary>
        /// 設定がまだ保存されていない (初回起動)
        /// </summary>
        public static bool IsFirstRun { get { return !PlayerPrefs.HasKey("Lang"); } }

        /// <summary>
        /// セーブを読む (起動時)
        /// </summary>
        public static void Load()
        {
            // Missing keys fall back to the current PlayerData values, or to sound on for BGM and
            // SE.
            PlayerData.Lang = PlayerPrefs.GetInt("Lang", PlayerData.Lang);
            PlayerData.BGM = PlayerPrefs.GetInt("BGM", 1) == 1;
            PlayerData.SE = PlayerPrefs.GetInt("SE", 1) == 1;
            PlayerData.useSocial = PlayerPrefs.GetInt("useSocial", PlayerData.useSocial);
            if (PlayerPrefs.HasKey("purchase"))
            {
                PlayerData.purchase = JsonMapper.ToObject<Dictionary<string, string>>(PlayerPrefs.GetString("purchase"));
            }
            MsgLib.changeLang(PlayerData.Lang);
            SoundController.BGMMuted = !PlayerData.BGM;
            SoundController.SEMuted = !PlayerData.SE;

            // Save writes the three progress keys together, so the presence of "player" is taken
            // to mean "game" and "buyDress" exist too.
            if (PlayerPrefs.HasKey("player"))
            {
                SceneManager.MyplayerData = PlayerData.getPlayerData(new MyByteStream(Convert.FromBase64String(PlayerPrefs.GetString("player")), null));
                SceneManager.MyplayerDataNew = JsonMapper.ToObject<GameData>(PlayerPrefs.GetString("game"));
                PlayerData.buyDress = JsonMapper.ToObject<List<int>>(PlayerPrefs.GetString("buyDress"));
            }
        }

        /// <summary>
        /// 設定と課金アイテムを保存
        /// </summary>
        public static void SaveSys()
        {
            PlayerPrefs.SetInt("Lang", PlayerData.Lang);
            PlayerPrefs.SetInt("BGM", PlayerData.BGM ? 1 : 0);
            PlayerPrefs.SetInt("SE", PlayerData.SE ? 1 : 0);
            PlayerPrefs.SetInt("useSocial", PlayerData.useSocial);
            // Writing "Lang" here is what makes IsFirstRun false from then on.
            PlayerPrefs.SetString("purchase", JsonMapper.ToJson(PlayerData.purchase));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// プレイヤーデータ (ゴールドで買ったドレスも) を保存
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.SetString("player", Convert.ToBase64String(SceneManager.MyplayerData.getByteStream().ToArray()));
            PlayerPrefs.SetString("game", JsonMapper.ToJson(SceneManager.MyplayerDataNew));
            PlayerPrefs.SetString("buyDress", JsonMapper.ToJson(PlayerData.buyDress));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// プレイヤーデータを消す (設定と課金アイテムは残る)
        /// </summary>
        public static void ResetData()
        {
            SceneManager.MyplayerData = new PlayerData();
            SceneManager.MyplayerDataNew = new GameData();
            // Cleared in place, and Save then writes all three progress keys, so the next Load
            // reads the empty data back.
            PlayerData.buyDress.Clear();
            Save();
        }
    }
}
