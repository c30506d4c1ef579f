/*
 * Loads quiz rows and groups them into lists keyed by grade. LoadAll creates the singleton on
 * first use, clears it, then reads the binary table from a TextAsset's bytes. ImportExcelDatas
 * reads the sheets Grade3 to Grade6 and passes each row through a check. Rows without an answer,
 * outside grades 3 to 6, or whose answer matches no choice are dropped. A question already stored
 * for its grade is counted as an overlap and skipped. OnLoad runs each stored quiz's
 * OnDeserialized hook, and CloneDataInfos shares another manager's dictionary instead of copying
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FlexFramework.Excel;

namespace Zensator.GalriRio
{
    #region Classes
    [Serializable]
    [TableAttribute(0)]
    public class DfDataInfo_Quiz : JDataInfo
    {
        // [REQUIRED]
        [Column(0)]	public int							Key;
        [Column(1)] public eQuizType                    QuizType;
        [Column(2)] public int                          Grade                       = 0;
        [Column(3)] public int                          Stage                       = 0;
		[Column(4)] public int                          SubStage                    = 0;
        [Column(5)] public int                          RewardGold                  = 0;
        [Column(6)] public int                          RewardScore                 = 0;
        [Column(7)] public string                       Question;
        [Column(8)] public string                       Answer;
        [Column(9)] public string                       CustomParam1;
        [Column(10)] public string                      CustomParam2;
        [Column(11)] public string                      CustomParam3;
        [Column(12)] public string                      CustomParam4;

        /// <summary>
        /// One-based position of Answer among the choice columns, set only during the Excel import;
        /// 0 means no match was recorded.
        /// </summary>
        public int AnswerIndex = 0;
    }
    #endregion

    // ============================================================================
    //      DataInfoManager
    [Serializable]
    public class DfDataInfoManager : JDataInfoManager
    {
        #region Field & Property
        public static DfDataInfoManager Instance { get { return _instance as DfDataInfoManager; } }
		/// <summary>
		/// Reads through Instance, so it throws if LoadAll has not created the singleton.
		/// </summary>
		public static Dictionary<int, List<DfDataInfo_Quiz>> QuizDatas { get => Instance._quizDatas; }
		private Dictionary<int, List<DfDataInfo_Quiz>> _quizDatas = new Dictionary<int, List<DfDataInfo_Quiz>>();

		/// <summary>
		/// One counter per grade 3 to 6, indexed by grade minus 3.
		/// </summary>
		private int[] _overlapQuizCount = new int[4];
		#endregion

		#region Override Methods
		protected DfDataInfoManager() {}

        public override void Clear()
        {
            base.Clear();
			_quizDatas.Clear();
        }

		static string _excelPath = "Resources/DataInfo/QuizTable.xlsx";
		static string _jsonPath = "Resources/DataInfo/QuizTable.txt";
		public static void LoadAll(TextAsset jsonText)
        {
			if (_instance == null)
				_instance = new DfDataInfoManager();

			// Clearing first keeps data from an earlier load from mixing with the new table.
			_instance.Clear();

			_instance.ReadAllBinaryDataInfos(jsonText.bytes);
		}

		public override void ImportExcelDatas(WorkBook workBook)
		{
			System.Action<DfDataInfo_Quiz> addQuizData = (dq) =>
            {
                // Limiting grades to 3..6 keeps grade minus 3 inside the four-slot count arrays
                // used below.
                if (String.IsNullOrEmpty(dq.Answer) == true || dq.Grade < 3 || 6 < dq.Grade)
                {
                    return;
                }

				bool isValid = false;
				switch (dq.QuizType)
				{
				case eQuizType.PICK:
					{
						string[] answers = { dq.CustomParam1, dq.CustomParam2, dq.CustomParam3, dq.CustomParam4 };
						for (int i = 0; i < 4; ++i)
						{
							// Comparison is case-sensitive; for example, if Answer equals
							// CustomParam3, AnswerIndex becomes 3.
							if (string.Compare(dq.Answer, answers[i]) == 0)
							{
								dq.AnswerIndex = i + 1;
								isValid = true;
								break;
							}
						}
					}
					break;

				case eQuizType.OX:
					{
						string[] answers = { dq.CustomParam1, dq.CustomParam2 };
						for (int i = 0; i < 2; ++i)
						{
							if (string.Compare(dq.Answer, answers[i]) == 0)
							{
								dq.AnswerIndex = i + 1;
								isValid = true;
								break;
							}
						}
					}
					break;
				}

				// Quiz types other than PICK and OX never set isValid, so they always end up here.
				if (!isValid)
				{
					Debug.LogWarning(string.Format("DfDataInfoManager::ImportExcelDatas - [Not Valid Data [QuizType:{0} Grade:{1} Key:{2}]]", dq.QuizType, dq.Grade, dq.Key));
					return;
				}

				// The list for a grade is created when its first valid row arrives.
				if (!_quizDatas.TryGetValue(dq.Grade, out List<DfDataInfo_Quiz> quizs))
                {
                    quizs = new List<DfDataInfo_Quiz>();
                    _quizDatas.Add(dq.Grade, quizs);
                }

                // 중복 체크
                foreach(var item in quizs)
                {
					// Duplicates are matched by exact question text within one grade; the first
					// row kept wins.
					if (string.Equals(item.Question, dq.Question))
					{
						_overlapQuizCount[dq.Grade - 3]++;
						return;
					}
				}

                quizs.Add(dq);
			};

			// The row's Grade column, not the sheet name, decides which list a row joins.
			LoadExcelSheet<DfDataInfo_Quiz>(workBook, "Grade3").ForEach(addQuizData);
			LoadExcelSheet<DfDataInfo_Quiz>(workBook, "Grade4").ForEach(addQuizData);
			LoadExcelSheet<DfDataInfo_Quiz>(workBook, "Grade5").ForEach(addQuizData);
			LoadExcelSheet<DfDataInfo_Quiz>(workBook, "Grade6").ForEach(addQuizData);

            // Totals come from the kept rows only, after dropped and duplicate rows are gone.
            int[] totalQuizs = new int[4];
            foreach(var pair in _quizDatas)
                totalQuizs[pair.Key - 3] += pair.Value.Count;

            for(int i = 0; i < 4; ++i)
                Debug.LogWarning(string.Format("DfDataInfoManager::ImportExcelDatas - [Grade {0}]: TotalQuizCount: {1} | Overlap QuizCount: {2}", i + 3, totalQuizs[i], _overlapQuizCount[i]));
		}

        public override void OnLoad()
        {
            foreach(var quizs in _quizDatas.Values)
				foreach (var quiz in quizs)
                    quiz.OnDeserialized();
        }

        public override void CloneDataInfos(JDataInfoManager src)
        {
            // Assigns the same dictionary reference, so later changes through either manager show
            // in both.
            _quizDatas = (src as DfDataInfoManager)._quizDatas;
        }
        #endregion
    }
}
