/*
 * Supplies helper types for ordering uint-keyed pairs that hold VCDObject values: empty tag
 * classes, a comparer holder, static boolean flag types and TreeMapTraits. TreeMapTraits keeps one
 * key predicate and orders whole pairs by applying that predicate to their uint keys only.
 */
using ipp_dotnet__vcd_decoder;
using Microsoft.VisualC.StlClr;
using System.Collections;
using System.Collections.Generic;

namespace cliext
{
    internal class input_iterator_tag { public input_iterator_tag(input_iterator_tag A_0) { } public input_iterator_tag() { } }
    internal class output_iterator_tag { public output_iterator_tag(output_iterator_tag A_0) { } public output_iterator_tag() { } }
    internal class _Int_iterator_tag { public _Int_iterator_tag(_Int_iterator_tag A_0) { } public _Int_iterator_tag() { } }
    /// <summary>
    /// Stores the comparer it is given as-is in _Mycomp, with no null check.
    /// </summary>
    internal class ComparerHolder { internal IComparer _Mycomp; public ComparerHolder(IComparer _Comp) { _Mycomp = _Comp; } }

    /// <summary>
    /// The flag is read through the type, not an instance: FalseFlag.value starts false and
    /// TrueFlag.value starts true.
    /// </summary>
    internal struct FalseFlag { public static bool value = false; }
    internal struct TrueFlag { public static bool value = true; }
}

namespace cliext.impl
{
    internal class TreeMapTraits
    {
        internal BinaryDelegate<uint, uint, bool> comp;
        /// <summary>
        /// Both constructors set _Multi to false, and nothing in this class changes it.
        /// </summary>
        internal bool _Multi;

        public TreeMapTraits(BinaryDelegate<uint, uint, bool> _Pred)
        {
            comp = _Pred;
            _Multi = false;
        }

        public TreeMapTraits()
        {
            // Without a predicate, keys are ordered by Module1.IsLessUint.
            comp = new BinaryDelegate<uint, uint, bool>(Module1.IsLessUint);
            _Multi = false;
        }

        public BinaryDelegate<uint, uint, bool> key_comp()
        {
            return comp;
        }

        /// <summary>
        /// Each call builds a new delegate over _Value_compare, so it follows whatever comp this
        /// instance holds; for example, pairs with keys 3 and 7 compare as comp(3, 7).
        /// </summary>
        public BinaryDelegate<GenericPair<uint, VCDObject>, GenericPair<uint, VCDObject>, bool> value_comp()
        {
            return new BinaryDelegate<GenericPair<uint, VCDObject>, GenericPair<uint, VCDObject>, bool>(_Value_compare);
        }

        public static uint get_key(ref GenericPair<uint, VCDObject> _Val)
        {
            return _Val.first;
        }

        /// <summary>
        /// Does nothing with the pair.
        /// </summary>
        public static void unmake_value(ref GenericPair<uint, VCDObject> _Val)
        {
        }

        internal bool _Value_compare(GenericPair<uint, VCDObject> _Left, GenericPair<uint, VCDObject> _Right)
        {
            return comp(_Left.first, _Right.first);
        }
    }
}
