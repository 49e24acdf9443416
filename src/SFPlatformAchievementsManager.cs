using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

public class SFPlatformAchievementsManager : MonoBehaviour
{
    public static SFPlatformAchievementsManager Instance; 
        
    // method to resolve conflicts local and saved game data, should return which sahved game data is the new save and should return index
    // 0 for data1 and 1 for data2
    public delegate int SFConflictResolutionDelegate(byte[] data1, byte[] data2);
    public SFConflictResolutionDelegate ConflictResolutionCallback;

    [HideInInspector]
    public SFPlatformAchievement[] Achievements;

    [HideInInspector]
    public SFPlatformLeaderboard[] Leaderboards;

    UnityAction _onAuthenticatedAction;

    bool _storeStats;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
    }

    private void Start()
    {
        Achievements = GetComponentsInChildren<SFPlatformAchievement>();
        Leaderboards = GetComponentsInChildren<SFPlatformLeaderboard>();

        #if UNITY_ANDROID
        
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build());
        GooglePlayGames.PlayGamesPlatform.Activate();

        Authenticate((bool res) =>
                     {
                         if (res && _onAuthenticatedAction != null)
                         {
                             _onAuthenticatedAction();
                         }
                         Debug.Log("achievements social platform authenticate result=" + res);
                         if(res)
                         {
                             SyncAchievements();
                         }
                     });
#endif
    }

    public void SetOnAuthenticatedAction(UnityAction action)
    {
        _onAuthenticatedAction = action;

        if(Social.localUser.authenticated) { _onAuthenticatedAction (); }
    }

    public void ShowAchievementsPage()
    {
        Social.ShowAchievementsUI();
    }

    public void ShowLeaderboardsPage()
    {
        Social.ShowLeaderboardUI();
    }

    public void IncrementSteamStat(string statId)
    {

    }    

    public void IncrementAchievement(string achievementId)
    {
        if(!IsAuthenticated())
            return;

        Debug.Log("incrementing achievement " + achievementId);
        
        if(Achievements == null)
            return;
        
        SFPlatformAchievement achievement = Achievements.FirstOrDefault(x => x.AchievementId == achievementId);
        
        if(achievement == null)
        {
            Debug.LogError("could not find achievement " + achievementId);
            return;
        }

        if(!string.IsNullOrEmpty(achievement.GooglePlayId))
        {
            if(achievement.TotalSteps == 1)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achievement.GooglePlayId, 100.0f, (bool res) =>
                {
                    Debug.Log("google play achievement unlocked succesfully id=" + achievementId);
                });
            }
            else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(achievement.GooglePlayId, 1,  (bool res) =>
                 {
                     Debug.Log("google play achievement incremented succesfully id=" + achievementId);
                 });
            }
        }
    
    }

    private void Authenticate(UnityAction<bool> onAuthenticatedAction)
    {
        if(Social.localUser.authenticated == true)
        {
            if (onAuthenticatedAction != null)
            {
                onAuthenticatedAction(true);
            }
            return;
        }

        Social.localUser.Authenticate((bool res) =>
        {
            if (onAuthenticatedAction != null)
            {
                onAuthenticatedAction(res);
            }
        });
    }

    public void Update()
    {

    }
    
    void ReportProgress(SFPlatformAchievement achievement)
    {
        Debug.Log("reporting progress for " + achievement.AchievementId + " step=" + achievement.CurrentStep + "/" + achievement.TotalSteps);
        
        if(Social.localUser.authenticated)
        {
            float progress = 100f * achievement.CurrentStep / achievement.TotalSteps;
            Debug.Log("report progress for " + achievement.AchievementId + " platform id=" + achievement.GetPlatformId() + " progress=" + progress);
            Social.ReportProgress(achievement.GetPlatformId(), progress, (bool res) => 
            {
                Debug.Log("achievement report progress result=" + res);
            });            
        }
    }
    
    private void SyncAchievements()
    {
    
    }
    
    #region leaderboards

    public void RequestPlayerScore(string leaderboardName, UnityAction<int, long> reportAction)
    {
        if(!Social.localUser.authenticated)
            return;
            
        SFPlatformLeaderboard leaderboard = Leaderboards.FirstOrDefault(x => x.name == leaderboardName);
        
        if(leaderboard == null)
        {
            return;
        }

        Debug.Log("social requesting leader board scores");
        Social.LoadScores(leaderboard.GetPlatformId(), (IScore[] scores) =>
                          {
                              Debug.Log("social returned leader board scores");

                              foreach (var score in scores)
                              {
                                  Debug.Log("social score userID=" + score.userID + " localuserid=" + Social.localUser.id + " score=" + score.value + " rank=" + score.rank);
                                  
                                  if (score.userID == Social.localUser.id)
                                  {
                                       Debug.Log("social found user userID=" + score.userID + " localuserid=" + Social.localUser.id + " score=" + score.value + " rank=" + score.rank);
                                      reportAction(score.rank, score.value);
                                      return;
                                  }
                              }
                              
                              reportAction(0, 0);
                          });
    }

    // looks up the leaderboard by its object name
    public void PostScore(string leaderboardName, long score)
    {
        SFPlatformLeaderboard leaderboard = Leaderboards.FirstOrDefault(x => x.name == leaderboardName);
        
        if(leaderboard == null)
        {
            Debug.LogError("social failed to find leaderboard with id " + leaderboardName);
            return;
        }

        PostScore(leaderboard, score);
    }

    public void PostScore(SFPlatformLeaderboard leaderBoard, long score)
    {
        Debug.Log("social reporting score to leaderboard with id " + leaderBoard.GetPlatformId());

        Social.ReportScore(score, leaderBoard.GetPlatformId(), (bool res) =>
                           {
                               Debug.Log("social leaderboard score submit result =" +  res);
                           });
    }

    // this currently implemented for android only
    public void SaveGame(string fileName, byte[] data, UnityAction<bool> onSavedAction)
    {
        if (ConflictResolutionCallback == null)
        {
            Debug.LogError("you can not save without first specifying a conflict resolution callback");
            if (onSavedAction != null)
            {
                onSavedAction(false);
            }
            return;
        }

        GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithManualConflictResolution(fileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, true, GooglePlayConflictResolver, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata savedGameMetaData) =>
        {
            if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
            {
                savedGameClient.CommitUpdate(savedGameMetaData, new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder().Build(), data,
                                             (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status2, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata metadata) =>
                {
                    if (onSavedAction != null)
                    {
                        onSavedAction(status2 == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success);
                    }
                    if (status2 != GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
                    {
                        Debug.LogError("save game commit update failed error=" + status2);
                    }
                });
            }
            else
            {
                Debug.LogError("save game open failed error=" + status);
                if (onSavedAction != null)
                {
                    onSavedAction(false);
                }
            }
        });
    }

    public void LoadGame(string fileName, UnityAction<bool, byte[]> onLoadedAction)
    {
        if (ConflictResolutionCallback == null)
        {
            Debug.LogError("you can't load a game without first specifying a conflict resolution callback");
            onLoadedAction(false, null);
            return;
        }

        GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithManualConflictResolution(fileName, GooglePlayGames.BasicApi.DataSource.ReadNetworkOnly, true, GooglePlayConflictResolver, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata savedGameMetaData) =>
        {
            if (status != GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
            {
                Debug.LogError("load game open failed error=" + status);
                onLoadedAction(false, null);
                return;
            }
            savedGameClient.ReadBinaryData(savedGameMetaData, (GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status2, byte[] data) =>
            {
                onLoadedAction(status2 == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success, data);
            });
        });
    }
#endregion

    public bool IsAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    public void GooglePlayConflictResolver(GooglePlayGames.BasicApi.SavedGame.IConflictResolver resolver, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game1,
                                           byte[] data1, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game2, byte[] data2)
    {
        Debug.Log("google play conflict resolver called,data1 length=" + data1.Length + " data2 length=" + data2.Length);
        if (ConflictResolutionCallback != null)
        {
            int index = ConflictResolutionCallback(data1, data2);

            if (index == 0)
            {
                resolver.ChooseMetadata(game1);
            }
            else
            {
                resolver.ChooseMetadata(game2);
            }
        }
        else
        {
            // simple conflict resolution, choose first one
            resolver.ChooseMetadata(game1);
        }
    }
}
