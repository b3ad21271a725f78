// Stand-in for Encog's activation functions (Encog.Engine.Network.Activation): the ones a feed-forward
// architecture string or an EG file names (sigmoid, hyperbolic tangent, linear), applied in place to a slice of an array.
using System;

namespace Encog.Engine.Network.Activation
{
    public interface IActivationFunction
    {
        void ActivationFunction(double[] d, int start, int size);
    }

    public class ActivationSigmoid : IActivationFunction
    {
        public void ActivationFunction(double[] d, int start, int size)
        {
            for (int i = start; i < start + size; i++)
            {
                d[i] = 1.0 / (1.0 + Math.Exp(-d[i]));
            }
        }
    }

    public class ActivationTANH : IActivationFunction
    {
        public void ActivationFunction(double[] d, int start, int size)
        {
            for (int i = start; i < start + size; i++)
            {
                d[i] = Math.Tanh(d[i]);
            }
        }
    }

    public class ActivationLinear : IActivationFunction
    {
        public void ActivationFunction(double[] d, int start, int size)
        {
        }
    }
}
