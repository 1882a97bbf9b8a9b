/*
 * Reads and creates ElementId numeric values on whichever Revit API version is loaded, by looking
 * up the id property and the long constructor through reflection once, in the static constructor.
 * The delegates found are reused for every call. Value tries the delegate, then parses ToString,
 * then IntegerValue, and gives -1 for null or when all of them fail.
 */
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    internal static class RevitIdUtils
    {
        /// <summary>
        /// Set once by the static constructor; every path, including the catch blocks, assigns both
        /// delegates.
        /// </summary>
        private static readonly Func<ElementId, long> _getIdValueFunc;
        private static readonly Func<long, ElementId> _createIdFunc;

        static RevitIdUtils()
        {
            try
            {
                // The gW() property is tried first and the mU() property second; both are read as
                // object and widened with Convert.ToInt64.
                var pValue = typeof(ElementId).GetProperty(Resources.UiStrings.gW());
                if (pValue != null)
                {
                    _getIdValueFunc = id => id != null ? Convert.ToInt64(pValue.GetValue(id, null)) : -1L;
                }
                else
                {
                    var pIntVal = typeof(ElementId).GetProperty(Resources.UiStrings.mU());
                    if (pIntVal != null)
                    {
                        _getIdValueFunc = id => id != null ? Convert.ToInt64(pIntVal.GetValue(id, null)) : -1L;
                    }
                    else
                    {
                        // Fallback to IntegerValue property directly (compile-time safe)
                        _getIdValueFunc = id => id != null ? id.IntegerValue : -1L;
                    }
                }
            }
            catch
            {
                _getIdValueFunc = id => id != null ? id.IntegerValue : -1L;
            }

            // Constructor for creating ElementId from long
            try
            {
                // Looks for a constructor taking a long; the fallback casts to int, which
                // truncates values outside the int range.
                var ctorInt64 = typeof(ElementId).GetConstructor(new[] { typeof(long) });
                if (ctorInt64 != null)
                    _createIdFunc = v => (ElementId)ctorInt64.Invoke(new object[] { v });
                else
                    _createIdFunc = v => new ElementId((int)v);
            }
            catch
            {
                _createIdFunc = v => new ElementId((int)v);
            }
		}

        public static long Value(ElementId id)
        {
            if (id == null) return -1L;
            try
            {
                if (_getIdValueFunc != null)
                {
                    var v = _getIdValueFunc(id);
                    // A result of -1 is treated as "no answer" and falls through to the next
                    // attempts, so an id whose real value is -1 still ends at -1.
                    if (v != -1L) return v;
                }
            }
            catch { }

            // parse string representation
            try
            {
                if (long.TryParse(id.ToString(), out var p)) return p;
            }
            catch { }
            try { return id.IntegerValue; } catch { }
            return -1L;
        }

        public static string ValueText(ElementId id)
        {
            return Value(id).ToString();
        }

        public static ElementId Create(long value)
        {
            return _createIdFunc(value);
        }

        public static bool SameId(ElementId left, ElementId right)
        {
            // Two nulls are not the same id; otherwise the numeric values are compared, not the
            // object references.
            return left != null && right != null && Value(left) == Value(right);
        }
    }
}
