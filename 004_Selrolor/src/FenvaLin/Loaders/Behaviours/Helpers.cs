using Facebook.Unity;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Protocol;
using Selrolor.Belvinia.Services.Client;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.Localization.Enums;

#pragma warning disable 618

public static class Helpers
{
    #region JsonUtility

    public static JSONProtocolSerializer _JSONUtility = null;

    public static JSONProtocolSerializer JSONUtility
    {
        get
        {
            if (_JSONUtility != null)
            {
                return _JSONUtility;
            }

            _JSONUtility = new JSONProtocolSerializer();

            return _JSONUtility;
        }
    }
    #endregion


    #region Length parsing
    /// <returns>if true use miles, otherwise use kilometers</returns>
    public static bool ShouldDisplayMilesNotKilometers()
    {
        return Singleton<LocalizationManager>.Instance.CurrentLanguage == Language.ENGLISH;
    }

    /// <param name="value">kilometers</param>
    /// <returns>miles if the current language uses them, kilometers otherwise</returns>
    public static float KilometersInMilesIfNecessary(float value)
    {
        if (ShouldDisplayMilesNotKilometers())
        {
            //for some reason there are 1.55 miles in 2.5 km, should be 1.609
            return value / 1.61f;
        }
     
        return value;
    }
    #endregion


    public static int[] ParseStringToIntArray(string text)
    {
        string[] pieces = text.Split(',');
        int[] ret = new int[pieces.Length];
        for (int i = 0; i < pieces.Length; i++)
        {
            ret[i] = Convert.ToInt32(pieces[i]);
        }

        return ret;
    }

    public static List<string> ReadStringAsListOfStrings(string sourceValue)
    {
        if (sourceValue.Contains(","))
        {
            string[] values = sourceValue.Split(',');
            if (values != null && values.Length > 0)
            {
                return values.ToList();
            }
        }
        return null;
    }

    /// <remarks>Returns null if not able to parse value into string. Treats empty string as with no values. (default value)</remarks>
    public static int[] TryParseStringToIntArray(string text)
    {
        if (text != null && text.Length > 1)
        {
            string[] pieces = text.Split(',');
            int[] ret = new int[pieces.Length];
            for (int i = 0; i < pieces.Length; i++)
            {
                int parsedInt = 0;
                Int32.TryParse(pieces[i], out parsedInt);
                ret[i] = parsedInt;
            }

            return ret;
        }
        else if (text != null)
        {
            int parsedInt = 0;
            if (Int32.TryParse(text, out parsedInt))
            {
                return new int[1] { parsedInt };
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }

    public static string GetInitialPackFileName()
    {
        bool isHD = Singleton<Controller>.Instance.QualityHD;
        string fileName = "INITIAL_FILES_ANDROID_" + (isHD ? "HD" : "SD");

        return fileName;
    }

    public static Color GetColorFromHex(string hexColor)
    {
        hexColor = hexColor.ToUpper();

        while (hexColor.Length < 6)
        {
            hexColor = "0" + hexColor;
        }

        float red = ((HexToInt(hexColor[1]) + (HexToInt(hexColor[0]) * 16))) / 255f;
        float green = ((HexToInt(hexColor[3]) + (HexToInt(hexColor[2]) * 16))) / 255f;
        float blue = ((HexToInt(hexColor[5]) + (HexToInt(hexColor[4]) * 16))) / 255f;
        return new Color { r = red, g = green, b = blue, a = 1 };
    }

    private static int HexToInt(char hexChar)
    {
        switch (hexChar)
        {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'B':
                return 11;
            case 'C':
                return 12;
            case 'D':
                return 13;
            case 'E':
                return 14;
            case 'F':
                return 15;
            default:
                return -1;
        }
    }

    public static string Md5Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = string.Empty;

        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    [Conditional("FENVALIN_DEBUG")]
    public static void DebugLog(string message, DebugType type = DebugType.GENERIC)
    {
#if FENVALIN_DEBUG
        bool showLog = false;

        if (type == DebugType.GENERIC)
        {
            showLog = true;
        }
        if (type == DebugType.MANAGER && Globals.LOG_MANAGERS)
        {
            showLog = true;
        }
        else if (type == DebugType.CAREER && Globals.LOG_CAREER)
        {
            showLog = true;
        }
        else if (type == DebugType.MAINMENU && Globals.LOG_MAINMENU)
        {
            showLog = true;
        }
        else if (type == DebugType.CONNECTION && Globals.LOG_CONNECTION)
        {
            showLog = true;
        }
        else if (type == DebugType.RANKINGS && Globals.LOG_RANKINGS)
        {
            showLog = true;
        }
        else if (type == DebugType.TRACKING && Globals.LOG_TRACKING)
        {
            showLog = true;
        }
        else if (type == DebugType.TRAININGS && Globals.LOG_TRAININGS)
        {
            showLog = true;
        }
        else if (type == DebugType.STORE && Globals.LOG_STORE)
        {
            showLog = true;
        }
        else if (type == DebugType.SHOP && Globals.LOG_SHOP)
        {
            showLog = true;
        }
        else if (type == DebugType.GAMEPLAY && Globals.LOG_GAMEPLAY)
        {
            showLog = true;
        }

        if (showLog)
        {
            UnityEngine.Debug.Log(message);
        }
#endif
    }

    public static void AssertWarning(bool condition, string message)
    {
        if (!condition)
        {
            UnityEngine.Debug.LogWarning(message);
        }
    }

    public static void AssertError(bool condition, string message)
    {
        if (!condition)
        {
            UnityEngine.Debug.LogError(message);
        }
    }

    public static void DefaultBelviniaErrorHandling(string methodName, Exception error, Action<string> errorCallback = null)
    {
        string message = error != null && error.Message != null ? error.Message : "Server generic error";

        if (errorCallback != null)
        {
            errorCallback(message);
        }
    }

    public static string GetLocalizedNationality(string nationality)
    {
        return Singleton<LocalizationManager>.Instance.GetLocalizedString(nationality.ToUpper());
    }

    public static string GetLocalizedCyclistType(CyclistType type)
    {
        return Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_" + type.ToString());
    }

    public static string GetLocalizedCyclistCategory(LeagueCategory league)
    {
        return Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_" + league.ToString());
    }

    public static string ReadAllText(string path)
    {
        using (var reader = new StreamReader(path))
        {
            return reader.ReadToEnd();
        }
    }

    public static float StringToFloat(string value)
    {
        return (float)Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static bool StringToBool(string value)
    {
        return Convert.ToBoolean(Int32.Parse(value));
    }

    public static string GetLocalizedDayOfWeek(int day)
    {
        string localizationID = "ID_MONDAY";

        switch (day)
        {
            case 1:
            default:
                localizationID = "ID_MONDAY";
                break;
            case 2:
                localizationID = "ID_TUESDAY";
                break;
            case 3:
                localizationID = "ID_WEDNESDAY";
                break;
            case 4:
                localizationID = "ID_THURSDAY";
                break;
            case 5:
                localizationID = "ID_FRIDAY";
                break;
            case 6:
                localizationID = "ID_SATURDAY";
                break;
            case 7:
                localizationID = "ID_SUNDAY";
                break;
        }

        return Singleton<LocalizationManager>.Instance.GetLocalizedString(localizationID);
    }

    public static string GetLocalizedMonth(int month)
    {
        string localizationID = "ID_MONDAY";

        switch (month)
        {
            case 1:
            default:
                localizationID = "ID_JANUARY";
                break;
            case 2:
                localizationID = "ID_FEBRUARY";
                break;
            case 3:
                localizationID = "ID_MARCH";
                break;
            case 4:
                localizationID = "ID_APRIL";
                break;
            case 5:
                localizationID = "ID_MAY";
                break;
            case 6:
                localizationID = "ID_JUNE";
                break;
            case 7:
                localizationID = "ID_JULY";
                break;
            case 8:
                localizationID = "ID_AUGUST";
                break;
            case 9:
                localizationID = "ID_SEPTEMBER";
                break;
            case 10:
                localizationID = "ID_OCTOBER";
                break;
            case 11:
                localizationID = "ID_NOVEMBER";
                break;
            case 12:
                localizationID = "ID_DECEMBER";
                break;
        }

        return Singleton<LocalizationManager>.Instance.GetLocalizedString(localizationID);
    }

    public static int[] GetCyclistsIdsTable(List<CyclistData> cyclists)
    {
        int[] cyclistsIds = new int[5];
        cyclistsIds[0] = cyclists[0].StaticData.CyclistId;
        cyclistsIds[1] = cyclists[1].StaticData.CyclistId;
        cyclistsIds[2] = cyclists[2].StaticData.CyclistId;
        cyclistsIds[3] = cyclists[3].StaticData.CyclistId;
        cyclistsIds[4] = cyclists[4].StaticData.CyclistId;

        return cyclistsIds;
    }

    public static List<Cyclist> GetAllCyclists(bool shouldOptimizePerformance, Cyclist[] cyclists, List<Team> teams)
    {
        if (!shouldOptimizePerformance)
            return cyclists.ToList();

        List<Cyclist> allCyclists = new List<Cyclist>(cyclists);

        foreach (Team team in teams)
        {
            if (!team.Data.IsPlayerTeam)
            {
                team.CalculateValuesForInactives();
                foreach (Cyclist cyclist in team.InactiveCyclists)
                    allCyclists.Add(cyclist);
            }
        }

        return allCyclists;
    }

    public static Guid IntToGuid(int value)
    {
        byte[] bytes = new byte[16];
        BitConverter.GetBytes(value).CopyTo(bytes, 0);
        return new Guid(bytes);
    }

    public static string GetRankText(int rank)
    {
        return rank.ToString() + GetRankSuffix(rank);
    }

    public static string GetRankSuffix(int rank)
    {
        string suffix = string.Empty;
        int ones = rank % 10;

        if (rank == 1 || ones == 1)
        {
            if (rank != 11)
            {
                suffix = "st";
            }
            else
            {
                suffix = "th";
            }
        }
        else if (rank == 2 || ones == 2)
        {
            if (rank != 12)
            {
                suffix = "nd";
            }
            else
            {
                suffix = "th";
            }
        }
        else if (rank == 3 || ones == 3)
        {
            if (rank != 13)
            {
                suffix = "rd";
            }
            else
            {
                suffix = "th";
            }
        }
        else
        {
            suffix = "th";
        }

        return suffix;
    }

    public static Color GetJerseyColor(JerseyType type, CompetitionType competitionType)
    {
        switch (type)
        {
            case JerseyType.TIME_RANKING_JERSEY:
                return competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? new Color(0.604f, 0.086f, 0.086f) : Color.yellow;
            case JerseyType.SPRINT_RANKING_JERSEY:
                return new Color(0.13f, 0.53f, 0.07f);
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? new Color(0.102f, 0.298f, 0.655f) : new Color(0.604f, 0.086f, 0.086f);
            case JerseyType.ADDITIONAL_RANKING_JERSEY:
            default:
                return Color.white;
        }
    }

    public static JerseyType GetWearingJersey(CyclistData cyclistData, EtapeSubType etapeSubType)
    {
        bool isMountain = etapeSubType == EtapeSubType.NORMAL_MOUNTAIN;

        if (cyclistData.IsTimeRankingJerseyWearer)
        {
            return JerseyType.TIME_RANKING_JERSEY;
        }
        else if (cyclistData.IsSprintRankingJerseyWearer)
        {
            if (isMountain && cyclistData.IsMountainRankingJerseyWearer)
            {
                return JerseyType.MOUNTAIN_RANKING_JERSEY;
            }

            return JerseyType.SPRINT_RANKING_JERSEY;
        }
        else if (cyclistData.IsMountainRankingJerseyWearer)
        {
            return JerseyType.MOUNTAIN_RANKING_JERSEY;
        }
        else if (cyclistData.IsAdditionalRankingJerseyWearer)
        {
            return JerseyType.ADDITIONAL_RANKING_JERSEY;
        }

        return JerseyType.UNKNOWN_JERSEY;
    }

    public static void SetCorrectIngameJersey(Image jerseyImage, CompetitionType competitionType, JerseyType jerseyType, bool disableImageIfNeeded = false, bool useRankingsBundle = false)
    {
        string correctName = null;

        if (jerseyType == JerseyType.TIME_RANKING_JERSEY)
        {
            correctName = "time";
        }
        else if (jerseyType == JerseyType.SPRINT_RANKING_JERSEY)
        {
            correctName = "sprint";
        }
        else if (jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {
            correctName = "mountain";
        }
        else if (jerseyType == JerseyType.ADDITIONAL_RANKING_JERSEY)
        {
            correctName = "additional";
        }

        string correctBundleName = null;
        switch (competitionType)
        {
            case CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION:
                correctBundleName = useRankingsBundle ? "rankings-buttons-fenvalin" : "ingame-jerseys-fenvalin";
                break;
            case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION:
                correctBundleName = useRankingsBundle ? "rankings-buttons-lv" : "ingame-jerseys-lv";
                break;
        }

        if (correctName != null && correctBundleName != null)
        {
            if (disableImageIfNeeded)
            {
                jerseyImage.gameObject.SetActive(true);
            }

            SpriteLoader.LoadSprite(jerseyImage, correctBundleName, correctName, false, false);
        }
        else if (disableImageIfNeeded)
        {
            jerseyImage.gameObject.SetActive(false);
        }
    }

    public static string GetJerseyImageName(JerseyType type)
    {
        switch (type)
        {
            case JerseyType.SPRINT_RANKING_JERSEY:
                return "sprint";
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return "mountain";
            case JerseyType.TIME_RANKING_JERSEY:
            default:
                return "time";
        }
    }
    
    public static string GetMultiJerseyImageName(JerseyType type)
    {
        switch (type)
        {
            case JerseyType.SPRINT_RANKING_JERSEY:
                return "greenRanks";
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return "polkaRanks";
            case JerseyType.TIME_RANKING_JERSEY:
            default:
                return "yellowRanks";
        }
    }

    public static string FormatFileSize(long size)
    {
        if (size / 1024 < 1)
        {
            return size + " B";
        }
        else
        {
            if (size / 1048576 < 1)
            {
                return size / 1024 + " KB";
            }
            else
            {
                if (size / 1073741824 < 1)
                {
                    return size / 1048576 + " MB";
                }
                else
                {
                    return size / 1073741824 + " GB";
                }
            }
        }
    }

    public static long FormatFileSize(long size, out string unit)
    {
        if (size / 1024 < 1)
        {
            unit = "B";
            return size;
        }
        else
        {
            if (size / 1048576 < 1)
            {
                unit = "KB";
                return size / 1024;
            }
            else
            {
                if (size / 1073741824 < 1)
                {
                    unit = "MB";
                    return size / 1048576;
                }
                else
                {
                    unit = "GB";
                    return size / 1073741824;
                }
            }
        }
    }

    public static void AddItemsToItemCollection(ref ItemsCollection outItemCollection, ItemsCollection items)
    {
        if (items == null)
        {
            return;
        }

        foreach (KeyValuePair<string, uint> entry in items)
        {
            if (outItemCollection.ContainsKey(entry.Key))
            {
                outItemCollection[entry.Key] = outItemCollection[entry.Key] + entry.Value;
            }
            else
            {
                outItemCollection.Add(entry.Key, entry.Value);
            }
        }
    }

    public static float GetCorrectSkillSetEnergyModificator(Cyclist cyclist)
    {
        CyclistSkillsSetData skillData = GetCorrectSkillSetData(cyclist);
        MapRoadType roadType = cyclist.GetCurrentRoadType();
        float result = 1;

        if (skillData != null)
        {
            result = roadType == MapRoadType.FLAT ? skillData.FlatMainEffectWithTraining : skillData.MountainMainEffectWithTraining;
            float secondaryEffect = roadType == MapRoadType.FLAT ? cyclist.BikeFlatEffectInfluenceCache : cyclist.BikeMountainEffectInfluenceCache;

            if (cyclist.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
            {
                secondaryEffect = cyclist.BikeFinishingEffectInfluenceCache;
            }

            result += secondaryEffect;
            result /= Globals.MAX_CYCLIST_SKILL_RATING;
            result += 0.5f;
            result = 2 - result;
            result = ((result - 0.5f) * 1.2f) + 0.4f;
        }
        return result / cyclist.CareerDifficultyMultiplier;
    }

    public static float GetCorrectSkillSetSpeedModificator(Cyclist cyclist)
    {
        CyclistSkillsSetData skillData = GetCorrectSkillSetData(cyclist);
        MapRoadType roadType = cyclist.GetCurrentRoadType();
        float result = 1;

        if (skillData != null)
        {
            result = roadType == MapRoadType.FLAT ? skillData.FlatMainEffectWithTraining : skillData.MountainMainEffectWithTraining;
            float secondaryEffect = roadType == MapRoadType.FLAT ? cyclist.BikeFlatEffectInfluenceCache : cyclist.BikeMountainEffectInfluenceCache;

            if (cyclist.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
            {
                secondaryEffect = cyclist.BikeFinishingEffectInfluenceCache;
            }

            result += secondaryEffect;
            result /= Globals.MAX_CYCLIST_SKILL_RATING;
            result += 0.5f;
            result = ((result - 0.5f) * 1.2f) + 0.4f;
        }

        if (cyclist.IsUsingMoraleBooster())
        {
            result *= 2;

            if (result > 2.5f)
            {
                result = 2.5f;
            }
        }

        return result * cyclist.CareerDifficultyMultiplier;
    }

    public static CyclistSkillsSetData GetCorrectSkillSetData(Cyclist cyclist)
    {
        CyclistSkillsSetData data = null;

        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
            case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                data = cyclist.Data.PelotonSkillWithTraining;
                break;
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                data = cyclist.Group.CyclistsCount <= 1 ? cyclist.Data.PuttingEffortSkillWithTraining : cyclist.Data.SharingEffortSkillWithTraining;
                break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                data = cyclist.Data.SlipstreamingSkillWithTraining;
                break;
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                data = cyclist.Data.CreateTrainSkillWithTraining;
                break;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                data = cyclist.Data.AttackWithTrainSkillWithTraining;
                break;
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                data = cyclist.Data.SprintingWithTeammateSkillWithTraining;
                break;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                data = cyclist.Data.GivingAllSkillWithTraining;
                break;
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                data = cyclist.Data.TryToEscapeSkillWithTraining;
                break;
            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                data = cyclist.Data.FollowEscapeSkillWithTraining;
                break;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                data = cyclist.Data.AwaitAndTryToFinishSkillWithTraining;
                break;
        }

        return data;
    }

    public static string AddAntiCacheParameter()
    {
        string antiCacheParam = "?t=" + DateTime.Now.Ticks.ToString() + UnityEngine.Random.Range(1000000, 8000000).ToString();
        return antiCacheParam;
    }

    public static DateTime DateTimeParseFromStringSavedAsUniversalTime(string value)
    {
        if (value != null)
        {
            value = value.Replace('_', ':');
            value = value.Replace('-', '/');

            return Convert.ToDateTime(value);
        }
        else
        {
            return ServerTime.Now;
        }
    }

    public static TimeSpan TimeSpanFromSeconds(int totalSeconds)
    {
        int hour = totalSeconds / 3600;
        int min = (totalSeconds / 60) % 60;
        int sec = totalSeconds % 60;

        return new TimeSpan(hour, min, sec);
    }

    public static string GenerateIdempotencyId()
    {
        return ServerTime.Now.Ticks.ToString() + Time.realtimeSinceStartup.ToString();
    }

    public static void ShowWaitingPopup(bool show = true)
    {
        Singleton<BelviniaManager>.Instance.ShowWaitingPopup(show);
    }

    public static string GetTimeLeftString(int totalSeconds)
    {
        return GetTimeLeftString(TimeSpanFromSeconds(totalSeconds));
    }

    public static string GetTimeLeftString(TimeSpan time)
    {
        string value = time.Days > 0 ? (time.Days.ToString() + "D ") : string.Empty;

        value += string.Format("{0}:{1}:{2}", time.Hours, time.Minutes.ToString("00"), time.Seconds.ToString("00"));

        return value;
    }

    public static void RestartLoadingWithoughSkippingCachedFiles()
    {
#if FENVALIN_DEBUG
        Debug.LogError("Restart with NOT skippping downloaded data!");
#endif

        Singleton<GameDataManager>.Instance.StaticDataLoadedCorrectly = true;
        Singleton<GameDataManager>.Instance.DynamicDataLoadedCorrectly = true;

        PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY", "0");
        PlayerPrefs.Save();

        Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;

        SceneRedirector.LoadScene("StartScene", null);
    }

    public static void RestartLoadingWithClearedCachedFiles()
    {
        for (int i = 0; i < DownloadedSpreadsheetData.AllSpreadsheetsNames.Count; ++i)
        {
            UnityEngine.Debug.LogError("deleting: " + DownloadedSpreadsheetData.AllSpreadsheetsNames[i]);
            Singleton<FenvaLin.FileManagement.FileManager>.Instance.DeleteFile(DownloadedSpreadsheetData.AllSpreadsheetsNames[i]);
        }

        RestartLoadingWithoughSkippingCachedFiles();
    }

    public static Hashtable GetHashtableValueFromHashtableIfExists(Hashtable hashtable, string key)
    {
        if (hashtable != null && hashtable.ContainsKey(key) && hashtable[key] is Hashtable)
        {
            return hashtable[key] as Hashtable;
        }

        return null;
    }

    public static Color GetColorForPercentage(float percentage, bool opposite = false)
    {
        float red = percentage * 2;
        float green = percentage < 0.5f ? 1 : 1 / percentage - 1;

        return new Color(opposite ? green : red, opposite ? red : green, 0.0f);
    }

    public static ulong GetAvailableDiskSpace()
    {
        AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment");
        AndroidJavaObject path = environment.CallStatic<AndroidJavaObject>("getDataDirectory");
        string absolutePath = path.Call<string>("getAbsolutePath");

        AndroidJavaClass versionClass = new AndroidJavaClass("android.os.Build$VERSION");
        int sdkVersion = versionClass.GetStatic<int>("SDK_INT");

        AndroidJavaObject stat = new AndroidJavaObject("android.os.StatFs", absolutePath);
        long availableBlocks, blockSize;

        if (sdkVersion < 18)
        {
            availableBlocks = stat.Call<int>("getAvailableBlocks");
            blockSize = stat.Call<int>("getBlockSize");
        }
        else
        {
            availableBlocks = stat.Call<long>("getAvailableBlocksLong");
            blockSize = stat.Call<long>("getBlockSizeLong");
        }

        long availableSize = availableBlocks * blockSize;
        return (ulong)availableSize;
    }
}

namespace FenvaLin.Loaders.Behaviours
{
    public class AccountLoading : LoadingBehaviour
    {
        [Header("Login")]
        [SerializeField]
        protected bool isLoaded;

        public override IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            PreProcess(onSuccess, onFail);
            Singleton<FenvaLin.Account.AccountFlowManager>.Instance.TryToLogin(OnLoginSuccess, OnLoginFail);

            while (!isLoaded)
                yield return null;

            PostProcess();
        }

        protected override void PreProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            isLoaded = false;
        }

        protected void OnLoginSuccess(FenvaLin.Account.LoginMethodType type)
        {
            PlayerPrefs.SetInt("NEW_SERVER_ACCOUNT_CREATED_FLAG", 1);
            PlayerPrefs.Save();
            Singleton<BelviniaManager>.Instance.GetGameMaintenanceInfo(null, true);
            isLoaded = true;
        }

        protected void OnLoginFail(Exception ex)
        {
            if (ex != null && ex.InnerException != null)
            {
                OnProcessFailed(ex);
            }
            else
            {
                if (Singleton<FenvaLin.Account.DeviceLogin>.Instance.IsLoggedIn)
                {
                    isLoaded = true;
                }
                else
                {
                    Singleton<FenvaLin.Account.AccountFlowManager>.Instance.TryToLogin(OnLoginSuccess, retryEx => OnProcessFailed(retryEx ?? new Exception("Login retry failed")));
                }
            }
        }
    }

    public class AdditionalStaticDataFromBundlesLoading : LoadingBehaviour
    {
        private int filesToLoadCount;
        private int loadedFilesCount;

        public override IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            isReady = true;
            yield return null;
        }
    }

    public class CareerLoading : LoadingBehaviour
    {

    }

    public class ChallengesLoading : LoadingBehaviour
    {

    }

    public class FilesLoading : LoadingBehaviour
    {
        [Header("Files")]
        public BelviniaFileGroupDownloader groupDownloader;
        [SerializeField]
        protected bool isLoaded;

        public override IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            if (groupDownloader)
            {
                groupDownloader.StartDownloaders(OnDownloadSuccess, OnProcessFailed);
            }
            else
            {
                OnProcessFailed(new Exception("groupDownloader is not assigned!"));
                yield break;
            }

            while (!isLoaded)
                yield return null;

            PostProcess();
        }

        protected override void PreProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            isLoaded = false;
        }

        private void OnDownloadSuccess()
        {
            isLoaded = true;
        }

        public void Retry()
        {
            groupDownloader.StopDownloaders();
            groupDownloader.StartDownloaders(OnDownloadSuccess, OnProcessFailed);
        }
    }

    public class ItemDatabaseLoading : LoadingBehaviour
    {
        [Header("Login")]
        [SerializeField]
        protected bool areItemsLoaded;

        public override IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            if (Singleton<FenvaLin.Account.DeviceLogin>.Instance.IsLoggedIn)
            {
                if (BelviniaManager.ResourcesInitializer == null)
                {
                    BelviniaManager.ResourcesInitializer = new Selrolor.Resources.ResourcesInitializer(Selrolor.Belvinia.Services.Registry.FileResourceRequestFactory, Selrolor.Belvinia.Services.Registry.ExternalDownloadRequestFactory, Selrolor.Belvinia.Services.Registry.ProtocolSerializer, Selrolor.Belvinia.Services.Registry.PlatformURL.Scheme);
                    yield return BelviniaManager.ResourcesInitializer.Initialize();
                }
                Singleton<FenvaLin.ResourcesManagement.ItemDatabase>.Instance.LoadItemDatabase(OnItemsLoaded, OnProcessFailed);

                while (!areItemsLoaded)
                    yield return null;
            }

            PostProcess();
        }

        protected override void PreProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            areItemsLoaded = false;
        }

        private void OnItemsLoaded()
        {
            if (Singleton<FenvaLin.Account.DeviceLogin>.Instance.IsLoggedIn)
            {
                Singleton<FenvaLin.Shop.IAPManager>.Instance.InitializePurchasing();
            }
            areItemsLoaded = true;
        }
    }

    public class LoadingBehaviour : MonoBehaviour
    {
        [Header("Behaviour Info")]
        public string LoadingProcessName;
        public string DisplayableDescriptionLocalizationID;
        [SerializeField]
        protected bool isReady;

        protected System.Action<LoadingBehaviour> onProcessSuccess;
        protected System.Action<LoadingBehaviour, System.Exception> onProcessFail;

        public virtual float LoadingProgress
        {
            get
            {
                return isReady ? 1 : 0;
            }
        }

        public virtual IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            PreProcess(onSuccess, onFail);
            yield return null;
            PostProcess();
        }

        protected virtual void PreProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            isReady = false;
            onProcessSuccess = onSuccess;
            onProcessFail = onFail;
        }

        protected virtual void PostProcess()
        {
            isReady = true;
            if (onProcessSuccess != null)
                onProcessSuccess(this);
        }

        protected virtual void OnProcessFailed(Exception ex)
        {
            StopCoroutine("LoadingProcess");
            if (onProcessFail != null)
                onProcessFail(this, ex);
        }
    }
}
