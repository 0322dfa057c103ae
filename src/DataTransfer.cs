/*
 * Sends signed POST requests to one game server for saving and fetching player profiles, reporting
 * match results, finding PvP opponents and reading rating tables. Each request method puts its
 * parameters into a dictionary, copies every pair into a WWWForm while appending key and value to
 * one string, adds the MD5 of that string from Md5Sum as field "m", then yields the WWW request.
 * Results are logged and then either written into PPlayer's static state or handed to one of the
 * static callback fields. Because those callbacks are static, overlapping requests of the same
 * kind share whichever callback was set last.
 */
using System.Text;
using System;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DataTransfer
{
    /// <summary>
    /// Callback types for results; the static fields of these types are invoked only when non-null
    /// and only after a response without error.
    /// </summary>
    public delegate void ProfileReciver(string profile);
    public delegate void RTableReciver(PvpInfo[] tab);
    public delegate void RCountReciver(int count);
    public delegate void EnemyReceiver(PvpInfo enemyInfo, int slot);

    /// <summary>
    /// Every request in this class posts to this one URL; the command in field "c" selects what the
    /// server does.
    /// </summary>
    public const string SERVER_URL = "http://server.example/profiles_ex/";

    /// <summary>
    /// Values sent in field "c"; each request method sends exactly one of them.
    /// </summary>
    private const string CMD_GET_PROFILE = "ATK";
    private const string CMD_SAVE_PROFILE = "SAVE";
    private const string CMD_END_GAME = "END";
    private const string CMD_GET_INFO = "INFO";
    private const string CMD_GET_SELF = "SELF";
    private const string CMD_GET_RATING_TAB = "R_TAB";
    private const string CMD_GET_RATING_COUNT = "R_COUNT";
    private const string CMD_GET_RATING_POS = "R_POS";
    private const string CMD_SAVE_RATING = "S_R_TD";

    /// <summary>
    /// Form field names; the same key strings are also appended to the signed string, so renaming
    /// one changes both the field and the signature the server receives.
    /// </summary>
    private const string ARG_CMD = "c";
    private const string ARG_MD5 = "m";
    private const string ARG_ID = "i";
    private const string ARG_PROFILE = "p";
    private const string ARG_NAME = "n";
    private const string ARG_AVATAR = "a";
    private const string ARG_ENEMY_ID = "e";
    private const string ARG_WIN_FLAG = "w";
    private const string ARG_RATING = "r";
    private const string ARG_RATING_TD = "t";
    private const string ARG_PVP_OR_TD = "f";
    private const string ARG_ONE = "x";
    private const string ARG_TWO = "y";

    /// <summary>
    /// OnReciveProfile, OnReciveRatingTab and OnReciveRatingCount are only read here, so callers
    /// must assign them before starting the request; the last two fields are overwritten by
    /// GetRatingPos and GetEnemyInfo from their arguments.
    /// </summary>
    public static ProfileReciver OnReciveProfile;
    public static RTableReciver OnReciveRatingTab;
    public static RCountReciver OnReciveRatingCount;
    public static RCountReciver OnReceiveRatingPos;
    public static EnemyReceiver OnReceiveEnemy;

    /// <summary>
    /// Returns the MD5 of pVersion + data + a version-specific suffix as 32 lowercase hex
    /// characters; every request signs its concatenated key/value string through this with the
    /// default version.
    /// </summary>
    public static string Md5Sum(string data, string pVersion = "101")
    {
        // Первый GetBytes конвертирует строку в последовательность байт 
        // с использованием кодировки (в данном случае UTF8).

        var encoding = new UTF8Encoding();
        string secretKeyPart = String.Empty;

        // Only version "101" gets the fixed suffix; any other version hashes just the version and
        // the data.
        if(pVersion == "101")
        {
            secretKeyPart = "SECRET_KEY_PART_PLACEHOLDER";
        }

        byte[] originalBytes = encoding.GetBytes(pVersion + data + secretKeyPart);

        // Создаем объект для выичисления хеша по алгоритму MD5
        var md5 = new MD5CryptoServiceProvider();
        byte[] md5Bytes = md5.ComputeHash(originalBytes);

        string md5String = String.Empty;

        // Each byte becomes two hex digits: byte 10 gives "a" from Convert.ToString(..., 16),
        // padded to "0a", so 16 MD5 bytes yield 32 characters.
        for(int i = 0; i < md5Bytes.Length; i++)
        {
            md5String += Convert.ToString(md5Bytes[i], 16).PadLeft(2, '0');// or x2 instead of 16    
        }

        return md5String.PadLeft(32, '0');
    }

    /// <summary>
    /// Uploads the profile, given as Base64 text, together with the player id, name, avatar flag
    /// and TD rating; the server reply is only logged.
    /// </summary>
    public static IEnumerator Save(string profile)
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_SAVE_PROFILE;
        param[ARG_ID] = Static.GetUniqueID();
        param[ARG_NAME] = PPlayer.name;
        // PPlayer.man is sent as 1 for true and 0 for false.
        param[ARG_AVATAR] = Convert.ToInt32(PPlayer.man).ToString();
        param[ARG_RATING_TD] = PPlayer.resources[ResourceType.RatingTD].ToString(); // NOTE : New TD Rating

        string md5 = string.Empty;
        // Fields and signature come from the same loop over the same dictionary, so they list
        // pairs in the same order; the pair c=SAVE, for example, adds "cSAVE" to the signed
        // string.
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));
        // The profile is decoded to raw bytes and sent as binary data outside the signature; a
        // string that is not valid Base64 throws here, before any request is made.
        form.AddBinaryData(ARG_PROFILE, Convert.FromBase64String(profile));

        using WWW www = new WWW(SERVER_URL, form);
        
        yield return www;
                
        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("SAVE_ERR: " + www.error);
        } else
        {
            Debug.Log("SAVE: " + www.text);
        }
    }

    /// <summary>
    /// Requests the profile of enemyId; on success the raw reply bytes are Base64-encoded and
    /// passed to OnReciveProfile, matching the Base64 form that Save accepts.
    /// </summary>
    public static IEnumerator Attack(string enemyId)
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_GET_PROFILE;
        param[ARG_ID] = Static.GetUniqueID();
        param[ARG_ENEMY_ID] = enemyId;

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        // An empty enemyId is handled like a network error, even though the request was still
        // sent.
        if(!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(enemyId))
        {
            Debug.Log("ATK_ERR: " + www.error);
            // Only when online is the failed enemy removed from every pvpEnemies slot holding that
            // id, so an offline failure keeps the slot for a later attempt.
            if(Onliner.isConnectedToInternet)
            {
                for(int i = 0; i < PPlayer.pvpEnemies.Length; i++)
                {
                    if(PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].udid == enemyId)
                    {
                        PPlayer.pvpEnemies[i] = null;
                    }
                }
            }
            // If a PvP scene is active, the player is sent back to the "NewCity" scene and a red
            // server-error message is shown.
            if(Static.instance.sManager is PvPSManager)
            {
                SceneParam sceneParam = new SceneParam();
                sceneParam.sceneName = "NewCity";
                Static.instance.LoadScene(sceneParam);
                TextGUI.instance.ShowMessage("gui_message_servererror", TextGUI.Colors.Red, null);
            }
        } else
        {
            Debug.Log("ATK: " + www.text + " with ID: " + enemyId);

            if(OnReciveProfile != null)
            {
                string profile = Convert.ToBase64String(www.bytes, 0, www.bytes.Length);
                OnReciveProfile(profile);
            }
        }
    }

    /// <summary>
    /// Reports the match result as 1 or 0; the reply text is read as the player's new PvP rating.
    /// </summary>
    public static IEnumerator EndGame(bool winFlag)
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_END_GAME;
        param[ARG_ID] = Static.GetUniqueID();
        param[ARG_WIN_FLAG] = Convert.ToInt32(winFlag).ToString();

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("END_ERR: " + www.error);
        } else
        {
            Debug.Log("END: " + www.text);

            int rating = 0;

            try
            {
                rating = Convert.ToInt32(www.text);

                // The loot entry gets the change before the stored rating is overwritten: an old
                // rating of 1000 and a reply of 1015 give loot 15, then 1015 is stored.
                if(Static.instance.sManager is PvPSManager)
                {
                    (Static.instance.uManager as BattleUManager).resourcesLoot[ResourceType.RatingPvP] =
                        rating - PPlayer.resources[ResourceType.RatingPvP];
                }

                PPlayer.resources[ResourceType.RatingPvP] = rating;
            } catch (Exception e)
            {
                Debug.Log("ERROR PARSING END GAME! " + e.Message);
            }
        }
    }

    /// <summary>
    /// Asks for an opponent near rating and hands a new one to func with the given slot; func
    /// replaces OnReceiveEnemy even when null, in which case the result is dropped.
    /// </summary>
    public static IEnumerator GetEnemyInfo(int rating, int slot = 0, EnemyReceiver func = null)
    {
        Debug.Log("Getting enemy with elo " + rating + " to slot " + slot);
        OnReceiveEnemy = func;

        // The loop sends at most two requests: the first repeated result allows one more try, and
        // the second does not.
        bool reroll = true;
        bool mayReroll = true;
        while(reroll)
        {
            reroll = false;
            // Each pass builds a fresh form and request, and the using declaration disposes that
            // request at the end of the pass.
            WWWForm form = new WWWForm();

            Dictionary<string, string> param = new Dictionary<string, string>();
            param[ARG_CMD] = CMD_GET_INFO;
            param[ARG_ID] = Static.GetUniqueID();
            param[ARG_RATING] = rating.ToString();

            string md5 = string.Empty;
            foreach(KeyValuePair<string, string> p in param)
            {
                form.AddField(p.Key, p.Value);
                md5 += p.Key + p.Value;
            }
            form.AddField(ARG_MD5, Md5Sum(md5));

            using WWW www = new WWW(SERVER_URL, form);

            yield return www;

            // A network error ends the loop with no callback and no reroll.
            if(!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("INFO_ERR: " + www.error);
            } else
            {
                Debug.Log("INFO: " + www.text);

                PvpInfo info = PvpInfo.parse(www.text);

                // A reply with an empty udid counts as not new, as does one whose udid already
                // sits in any pvpEnemies slot.
                var isNewEnemy = !string.IsNullOrEmpty(info.udid);

                for(int i = 0; i < PPlayer.pvpEnemies.Length; i++)
                {
                    if(PPlayer.pvpEnemies[i] != null && PPlayer.pvpEnemies[i].udid == info.udid)
                    {
                        isNewEnemy = false;
                    }
                }

                if(isNewEnemy)
                {
                    if(OnReceiveEnemy != null)
                    {
                        OnReceiveEnemy(info, slot);
                    }
                } else
                {
                    if(mayReroll)
                    {
                        reroll = true;
                        mayReroll = false;
                        Debug.Log("Got the same enemy. Rerolling.");
                    } else
                    {
                        // After two non-new results, the PvP entry in scenariosUnlock is set to
                        // the current timestamp plus 300 unless it already holds a later value, so
                        // an existing longer wait is never shortened.
                        var next = Production.currentTimestamp + 300d;
                        if(!PPlayer.scenariosUnlock.ContainsKey(Player.pvpStamp) || PPlayer.scenariosUnlock[Player.pvpStamp] < next)
                        {
                            PPlayer.scenariosUnlock[Player.pvpStamp] = next;
                        }
                        Debug.Log("Got the same enemy two times in a row. Pausing.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches ranks min to max of the PvP or TD table, sent as 1 or 0 in field "f"; no player id
    /// is sent.
    /// </summary>
    public static IEnumerator GetRatingTable(int min, int max, bool pvp_or_td)
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_GET_RATING_TAB;
        param[ARG_ONE] = min.ToString();
        param[ARG_TWO] = max.ToString();
        param[ARG_PVP_OR_TD] = Convert.ToInt32(pvp_or_td).ToString();

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("R_TAB_ERR: " + www.error);
        } else
        {
            Debug.Log("R_TAB: " + www.text);

            // The reply lists entries separated by '/', each parsed by PvpInfo.parse: "a/b" gives
            // two entries, and an empty reply still gives one entry parsed from an empty string.
            string[] result = www.text.Split('/');

            PvpInfo[] info = new PvpInfo[result.Length];

            for(int i = 0; i < result.Length; i++)
            {
                info[i] = PvpInfo.parse(result[i]);
            }

            if(OnReciveRatingTab != null)
            {
                OnReciveRatingTab(info);
            }
        }
    }

    /// <summary>
    /// Fetches the player's position in the PvP or TD table and passes it to func, which replaces
    /// OnReceiveRatingPos.
    /// </summary>
    public static IEnumerator GetRatingPos(bool pvp_or_td, RCountReciver func)
    {
        OnReceiveRatingPos = func;

        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_GET_RATING_POS;
        param[ARG_ID] = Static.GetUniqueID();
        param[ARG_PVP_OR_TD] = Convert.ToInt32(pvp_or_td).ToString();

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("R_POS_ERR: " + www.error);
        } else
        {
            Debug.Log("R_POS: " + www.text);

            if(OnReceiveRatingPos != null)
            {
                // The reply is read as a plain integer with int.Parse before it reaches the
                // callback.
                OnReceiveRatingPos(int.Parse(www.text));
            }
        }
    }

    /// <summary>
    /// Reads the player's current PvP rating from the server into PPlayer.resources; a reply that
    /// fails to convert is logged and the stored rating is kept.
    /// </summary>
    public static IEnumerator GetSelfInfo()
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_GET_SELF;
        param[ARG_ID] = Static.GetUniqueID();

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("INFO_ERR: " + www.error);
        } else
        {
            Debug.Log("INFO: " + www.text);

            int rating = 0;

            try
            {
                rating = Convert.ToInt32(www.text);
                PPlayer.resources[ResourceType.RatingPvP] = rating;
            } catch (Exception e)
            {
                Debug.Log("ERROR PARSING SELF_INFO! " + e.Message);
            }
        }
    }

    /// <summary>
    /// Sends the TD rating in field "r", the field GetEnemyInfo uses for the PvP rating, while Save
    /// sends the TD rating in field "t"; the reply is only logged.
    /// </summary>
    public static IEnumerator SaveRating(int ratingTD)
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_SAVE_RATING;
        param[ARG_ID] = Static.GetUniqueID();
        param[ARG_RATING] = ratingTD.ToString(); // NOTE : New TD Rating

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("SAVE_R_ERR: " + www.error);
        } else
        {
            Debug.Log("SAVE_R: " + www.text);
        }
    }

    /// <summary>
    /// Asks for the number of rated players; only the command is signed and no player id is sent.
    /// </summary>
    public static IEnumerator GetRatingCount()
    {
        WWWForm form = new WWWForm();

        Dictionary<string, string> param = new Dictionary<string, string>();
        param[ARG_CMD] = CMD_GET_RATING_COUNT;

        string md5 = string.Empty;
        foreach(KeyValuePair<string, string> p in param)
        {
            form.AddField(p.Key, p.Value);
            md5 += p.Key + p.Value;
        }
        form.AddField(ARG_MD5, Md5Sum(md5));

        using WWW www = new WWW(SERVER_URL, form);

        yield return www;

        if(!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("R_COUNT_ERR: " + www.error);
        } else
        {
            // count starts at 0, so a reply that fails to convert still reaches
            // OnReciveRatingCount, as 0.
            int count = 0;
            Debug.Log("R_COUNT: " + www.text);

            try
            {
                count = Convert.ToInt32(www.text);
            } catch (Exception e)
            {
                Debug.Log("ERROR PARSING RATING COUNT! " + e.Message);
            }

            if(OnReciveRatingCount != null)
            {
                OnReciveRatingCount(count);
            }
        }
    }
}
