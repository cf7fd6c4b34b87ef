/*
 * Defines progressions that map a long input to a value. InqMax reports an upper bound through an
 * out parameter, Get returns an untyped result, and IProgression<T> adds a typed GetValue.
 * IProgressionTable holds progressions by long key.
 */
using Turbine;

namespace GameShared
{
    #region IProgression

    public interface IProgression
    {
        DataID DID { get; set; }

        bool InqMax( out long max );

        void ReadFromExcelWorksheet( string[,] worksheet, int startRow );

        void Verify();

        object Get( long inputValue );
    }

    #endregion

    #region IProgression<T>

    public interface IProgression<T> : IProgression
    {
        T GetValue( long inputValue );
    }

    #endregion

    #region IProgressionTable

    internal interface IProgressionTable
    {
        System.Collections.Generic.Dictionary<long, IProgression> Progressions { get; }
    }

    #endregion
}
