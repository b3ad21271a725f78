// Stand-in for Encog's machine-learning interfaces (Encog.ML, Encog.ML.Data): the method, encodable and data contracts the game uses.
namespace Encog.ML
{
    public interface IMLMethod
    {
    }

    public interface IMLEncodable : IMLMethod
    {
        void DecodeFromArray(double[] encoded);
    }
}

namespace Encog.ML.Data
{
    public interface IMLData
    {
        double this[int x] { get; set; }
        int Count { get; }
    }
}

namespace Encog.ML.Data.Basic
{
    // Stand-in for Encog's BasicMLData: a vector of doubles.
    public class BasicMLData : IMLData
    {
        public double[] Data { get; set; }

        public BasicMLData(double[] d, bool copy)
        {
            Data = copy ? (double[])d.Clone() : d;
        }

        public BasicMLData(int size)
        {
            Data = new double[size];
        }

        public double this[int x]
        {
            get { return Data[x]; }
            set { Data[x] = value; }
        }

        public int Count => Data.Length;
    }
}
