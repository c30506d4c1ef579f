namespace Zensator.GalriRio
{
    // Star records of a signed-in player
    public class StarDataManager
    {
        //-- Properties
        public static StarDataManager Instance { get; } = new StarDataManager();

        //-- Body
        // CheckNewRecord: keeps the higher of the stored and the new star count
        public void CheckNewRecord(int grade, int mainStage, int subStage, int starCount)
        {
            DfNetData_StageInfo stageInfo = DfNetDataCenter.StageInfos[grade, mainStage, subStage];
            if (stageInfo.StarCount < starCount)
            {
                stageInfo.StarCount = starCount;
            }
        }
    }
}
