/*
 * Enumerations for grades, stages, quiz kinds, block kinds, bombs, character effects and
 * characters. Their numeric values double as array indexes in the scene, and GameScene turns their
 * names into object and sprite names, so changing the order or spelling shifts both.
 */
namespace Zensator.GalriRio
{
    //-- Grades: buttons pass 1..6, stored 0-based
    public enum eGrade
    {
        Es1 = 0,
        Es2,
        Es3,
        Es4,
        Es5,
        Es6,

        Max,
    }

    public enum eMainStage
    {
        /// <summary>
        /// None is -1, so Stage1 is 0 and Max equals the number of stages, 6.
        /// </summary>
        None = -1,
        Stage1,
        Stage2,
        Stage3,
        Stage4,
        Stage5,
        Stage6,

        Max,
    }

    public enum eSubStage
    {
        None = -1,
        Stage1,
        Stage2,
        Stage3,
        Stage4,
        Stage5,

        Max,
    }

    //-- Indexes DfQuiz's AnswerRoots: 0 the four options, 1 the O/X marks
    public enum eQuizType
    {
        PICK = 0,
        OX = 1,
    }

    public enum eBlockType
    {
        None,
        Fruit,
        Bomb,
        Stone,
    }

    public enum eFruitType
    {
        None = -1,
        Blue,
        Red,
        Green,
        Yellow,
        Purple,
        Orange,

        /// <summary>
        /// Count is 6, after Blue (0) through Orange (5), and GameScene builds six destroy roots
        /// and bursts to match.
        /// </summary>
        Count,
    }

    public enum eBombType
    {
        None = -1,
        /// <summary>
        /// Host.Board prints these three values as s, h and v by their numbers 0, 1 and 2.
        /// </summary>
        Shape,
        Horizontal,
        Vertical,
    }

    public enum eStoneType
    {
        None = -1,
        Default,
    }

    public enum eAbnormalType
    {
        Score,
        Timer,
        Bomb,
    }

    public enum eCharacter
    {
        Character1,
        Character2,
        Character3,
    }
}
