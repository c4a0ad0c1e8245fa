// Stand-in for STL/CLR's runtime assembly (Microsoft.VisualC.STLCLR): the reference assemblies have it,
// Mono does not. Only the members the decoder library uses.
namespace Microsoft.VisualC.StlClr
{
    public delegate TResult BinaryDelegate<TArg1, TArg2, TResult>(TArg1 _Left, TArg2 _Right);

    public class GenericPair<TValue1, TValue2>
    {
        public TValue1 first;
        public TValue2 second;
    }

    namespace Generic
    {
        public interface IInputIterator<TValue>
        {
            object container();
        }
    }
}
