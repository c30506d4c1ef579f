/*
 * Defines plain data holders for the user, a level's board rules and a stage's progress, plus a
 * static store for all of them. DfNetDataCenter keeps a grid of stage infos indexed by grade, main
 * stage and sub stage, along with the currently selected grade and stages. GuestLogin, also
 * reached through InitDatas, fills every grid slot with a fresh unlocked stage. It then attaches
 * one shared level setup per main stage. The current stage and level are read from the grid using
 * the three selection fields, which must hold valid indices first.
 */
using UnityEngine;

namespace Zensator.GalriRio
{
    public class DfNetData : JNetData
    {
    }

    public class DfNetData_User : DfNetData
    {
        public string UserID;
        public string Password;
        public string SchoolName;
        public int Grade = 0; // 초1 : 0, 초2 : 1, 초3 : 2, 초4 : 3, 초5 : 4, 초6 : 5
        public string UserName;
    }

    public class DfNetData_LevelInfo : DfNetData
    {
        public int Width;
        public int Height;
        public Vector2 Offset;
        public int UseFruitCount;
        public int MinDestroyCount;
        public int StoneCount;
        public int StoneSpawnRate;
        public int DestroyScore;
        public int MaxGaugeScore;
        /// <summary>
        /// Score thresholds for one, two and three stars, filled from MaxGaugeScore in
        /// initLevelInfos.
        /// </summary>
        public int[] StarGoalScores = new int[3];

    }

    public class DfNetData_StageInfo : DfNetData
    {
        public bool IsLock;
        public int MainStage;
        public int SubStage;
        public int StarCount;
        public DfNetData_LevelInfo LevelInfo;
	}

    public static class DfNetDataCenter
    {
        public static void ResetStageInfo()
        {
            // Clears the stage selection; Grade is left as it was.
            MainStage = eMainStage.None;
            SubStage = eSubStage.None;
        }

        public static void GuestLogin()
        {
            // Each call builds new stage infos for every slot, replacing any earlier star counts
            // or lock states.
            for (eGrade grade = eGrade.Es1; grade < eGrade.Max; ++grade)
            {
                for (eMainStage mainStage = eMainStage.Stage1; mainStage < eMainStage.Max; ++mainStage)
                {
                    for (eSubStage subStage = eSubStage.Stage1; subStage < eSubStage.Max; ++subStage)
					{
						StageInfos[(int)grade, (int)mainStage, (int)subStage]
							= new DfNetData_StageInfo() { IsLock = false, MainStage = (int)mainStage, SubStage = (int)subStage, StarCount = 0 };
					}

					StageInfos[(int)grade, (int)mainStage, 0].IsLock = false;
				}
            }

            // Must run after the grid is filled, because it writes LevelInfo into the slots
            // created above.
            initLevelInfos();
		}

		public static void InitDatas()
        {
            GuestLogin();
        }

        private static void initLevelInfos()
        {
            for (eMainStage mainStage = eMainStage.Stage1; mainStage < eMainStage.Max; ++mainStage)
            {
                DfNetData_LevelInfo levelInfo = new DfNetData_LevelInfo();
                levelInfo.Offset = new Vector2(0.0f, -1.0f);
                levelInfo.DestroyScore = 100;
                levelInfo.MaxGaugeScore = 50000;
				// With MaxGaugeScore 50000 the goals are 10000, 20000 and 35000.
				levelInfo.StarGoalScores = new int[3] { (int)(levelInfo.MaxGaugeScore * 0.2f), (int)(levelInfo.MaxGaugeScore * 0.4f), (int)(levelInfo.MaxGaugeScore * 0.7f) };

				// A main stage without a case here keeps a zero width and height.
				switch (mainStage)
                {
                    case eMainStage.Stage1:
                        levelInfo.Width = 6;
                        levelInfo.Height = 6;
                        levelInfo.UseFruitCount = 3;
                        levelInfo.MinDestroyCount = 2;
                        levelInfo.StoneCount = 3;
                        levelInfo.StoneSpawnRate = 1;
                        break;
                    case eMainStage.Stage2:
						levelInfo.Width = 8;
						levelInfo.Height = 6;
						levelInfo.UseFruitCount = 4;
						levelInfo.MinDestroyCount = 2;
						levelInfo.StoneCount = 3;
						levelInfo.StoneSpawnRate = 1;
						break;
                    case eMainStage.Stage3:
						levelInfo.Width = 8;
						levelInfo.Height = 8;
						levelInfo.UseFruitCount = 4;
						levelInfo.MinDestroyCount = 3;
						levelInfo.StoneCount = 4;
						levelInfo.StoneSpawnRate = 1;
						break;
                    case eMainStage.Stage4:
						levelInfo.Width = 10;
						levelInfo.Height = 8;
						levelInfo.UseFruitCount = 5;
						levelInfo.MinDestroyCount = 3;
						levelInfo.StoneCount = 5;
						levelInfo.StoneSpawnRate = 2;
						break;
                    case eMainStage.Stage5:
						levelInfo.Width = 11;
						levelInfo.Height = 9;
						levelInfo.UseFruitCount = 5;
						levelInfo.MinDestroyCount = 4;
						levelInfo.StoneCount = 6;
						levelInfo.StoneSpawnRate = 2;
						break;
                    case eMainStage.Stage6:
						levelInfo.Width = 13;
						levelInfo.Height = 10;
						levelInfo.UseFruitCount = 6;
						levelInfo.MinDestroyCount = 3;
						levelInfo.StoneCount = 7;
						levelInfo.StoneSpawnRate = 3;
						break;
                }

                // Starts at Es3, so lower grades keep a null LevelInfo and GetCurrentLevelInfo
                // returns null for them. One object is shared by every grade and sub stage of this
                // main stage, so editing it changes them all.
                for (eGrade grade = eGrade.Es3; grade < eGrade.Max; ++grade)
                {
                    for (eSubStage subStage = eSubStage.Stage1; subStage < eSubStage.Max; ++subStage)
                    {
                        StageInfos[(int)grade, (int)mainStage, (int)subStage].LevelInfo = levelInfo;
                    }
                }
            }
        }

        public static DfNetData_StageInfo GetCurrentStageInfo()
        {
            // Nothing checks the three selection fields, so they must index a filled slot.
            return StageInfos[(int)Grade, (int)MainStage, (int)SubStage];
        }

        public static DfNetData_LevelInfo GetCurrentLevelInfo()
        {
            return GetCurrentStageInfo().LevelInfo;
        }

        public static DfNetData_User User = new DfNetData_User();

        /// <summary>
        /// Every slot stays null until GuestLogin runs.
        /// </summary>
        public static DfNetData_StageInfo[,,]	StageInfos			= new DfNetData_StageInfo[(int)eGrade.Max, (int)eMainStage.Max, (int)eSubStage.Max];
		public static eGrade                    Grade;
		public static eMainStage                MainStage;
		public static eSubStage                 SubStage;
    }
}
