namespace Zensator.GalriRio
{
    // 별 기록
    public class StarDataManager
    {
        //-- 프로퍼티
        public static StarDataManager Instance { get; } = new StarDataManager();

        //-- 본문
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
