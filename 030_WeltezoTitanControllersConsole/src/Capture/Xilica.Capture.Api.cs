/*
 * Binds a native capture library through P/Invoke. Opaque handle structs wrap the library's
 * pointers, and packed structs mirror its records. The extern declarations at the end map each
 * exported function, every one returning a CCResult code. The internal instance methods in the
 * middle convert managed arguments (strings, Guids, arrays) into native form, make one or two
 * extern calls, and usually hand each CCResult with the method's name to
 * ComponentExtension.CheckResult before returning the out value. Text crosses the boundary as
 * native string handles that a CCString creates from UTF-8 bytes and deletes when disposed.
 * Collections are read in two steps: a count call sizes a managed array, then a get call fills it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;

namespace Capture
{
    /// <summary>
    /// Everything lives inside this one class: nested handle, record and enum types, static
    /// externs, a few static conversion helpers, and internal instance wrappers. Because it derives
    /// from MarshalByRefObject, a caller in another AppDomain can hold a proxy and have every
    /// wrapper run in the domain that loaded the native library.
    /// </summary>
    public class Component : MarshalByRefObject
    {
        /// <summary>
        /// InitialiseLibrary passes this as the first argument of CCLibraryInitialize. It names the
        /// interface version that the extern signatures in this class are written against.
        /// </summary>
        public const UInt32 ApiVersion = 113;

        /// <summary>
        /// Wraps a native string pointer that only the library reads or frees. Equality and hashing
        /// go by address, so two handles are equal only when they refer to the same native object,
        /// not when their text matches.
        /// </summary>
        [Serializable]
        // ReSharper disable once InconsistentNaming
        public struct CCStringHandle
        {
            /// <summary>
            /// The raw native pointer, zero for the Null handle. As the only field it gives the
            /// struct the size of a pointer, so it can be passed by value to the externs exactly as
            /// the native side expects.
            /// </summary>
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCStringHandle x, CCStringHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCStringHandle x, CCStringHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                // The type test runs first, so a boxed handle of another handle type compares
                // unequal even when it holds the same address.
                return obj is CCStringHandle && (IntPtr) Value == ((CCStringHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                // Hashes the address, so equal handles always hash alike and can serve as
                // dictionary keys.
                return Value.GetHashCode();
            }

            /// <summary>Represent as string.</summary>
            public override string ToString()
            {
                // A Null handle prints as a fixed placeholder without calling into the library.
                if ((IntPtr) Value == Null.Value)
                {
                    return "(null)";
                }

                // Two-step read: ask the library how many UTF-8 bytes the string occupies, then
                // allocate a buffer of exactly that size for CCStringGetUTF8Data to fill. The
                // CCResult of neither call is inspected here.
                uint length;
                CCStringGetUTF8Length(this, out length);
                var data = new byte[length];
                CCStringGetUTF8Data(this, data);
                // The last byte of the buffer is treated as a terminator and left out. For a
                // reported length of 6 holding the five bytes of "hello" plus a terminator, bytes
                // 0 to 4 are decoded and "hello" is returned.
                return System.Text.Encoding.UTF8.GetString(data, 0, (int) length - 1);
            }

            /// <summary>Null value.</summary>
            public static CCStringHandle Null = new CCStringHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Same handle pattern as CCStringHandle, for a native image, but without a ToString
        /// override, so printing one shows only the struct's type name.
        /// </summary>
        [Serializable]
        public struct CCImageHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCImageHandle x, CCImageHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCImageHandle x, CCImageHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCImageHandle && (IntPtr) Value == ((CCImageHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCImageHandle Null = new CCImageHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a native project, the object that fixtures, forms, materials, universes,
        /// filters and smoke boxes are created against and added to. ProjectCreate and
        /// ProjectCreateFromFile start from Null and receive the real pointer through an out
        /// parameter.
        /// </summary>
        [Serializable]
        public struct CCProjectHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCProjectHandle x, CCProjectHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCProjectHandle x, CCProjectHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCProjectHandle && (IntPtr) Value == ((CCProjectHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCProjectHandle Null = new CCProjectHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a view opened in a host window by ViewOpen. The camera, live-rendering and
        /// selection externs take it, and ViewClose passes it back to the library to close.
        /// </summary>
        [Serializable]
        public struct CCViewHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCViewHandle x, CCViewHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCViewHandle x, CCViewHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCViewHandle && (IntPtr) Value == ((CCViewHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCViewHandle Null = new CCViewHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle for the headless view externs, which open with a width and height instead of a
        /// parent window and offer their own camera, resize and snapshot calls.
        /// </summary>
        [Serializable]
        public struct CCHeadlessViewHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCHeadlessViewHandle x, CCHeadlessViewHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCHeadlessViewHandle x, CCHeadlessViewHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCHeadlessViewHandle && (IntPtr) Value == ((CCHeadlessViewHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCHeadlessViewHandle Null = new CCHeadlessViewHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a native universe created by UniverseCreate. UniverseSetLevels writes channel
        /// levels into it, and FixtureSetControllerPatch patches a fixture controller to it.
        /// </summary>
        [Serializable]
        public struct CCUniverseHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCUniverseHandle x, CCUniverseHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCUniverseHandle x, CCUniverseHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCUniverseHandle && (IntPtr) Value == ((CCUniverseHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCUniverseHandle Null = new CCUniverseHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle used by the CCGroup externs, which list a group's nested groups, fixtures, forms
        /// and trusses with the same count-then-fill pattern as the project externs.
        /// </summary>
        [Serializable]
        public struct CCGroupHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCGroupHandle x, CCGroupHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCGroupHandle x, CCGroupHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCGroupHandle && (IntPtr) Value == ((CCGroupHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCGroupHandle Null = new CCGroupHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a smoke box created against a project by SmokeBoxCreate and added with
        /// ProjectAddSmokeBox. Its auto-size flag and parameters are read and written through the
        /// SmokeBox wrappers.
        /// </summary>
        [Serializable]
        public struct CCSmokeBoxHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCSmokeBoxHandle x, CCSmokeBoxHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCSmokeBoxHandle x, CCSmokeBoxHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCSmokeBoxHandle && (IntPtr) Value == ((CCSmokeBoxHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCSmokeBoxHandle Null = new CCSmokeBoxHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a fixture, created from a type identifier, blueprint or data blob. Most
        /// wrappers in this class take one to read or change transformation, patch, mode, zoom,
        /// selection or filters.
        /// </summary>
        [Serializable]
        public struct CCFixtureHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCFixtureHandle x, CCFixtureHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCFixtureHandle x, CCFixtureHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCFixtureHandle && (IntPtr) Value == ((CCFixtureHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCFixtureHandle Null = new CCFixtureHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a filter created by CreateFilter and attached with FixtureAddFilter.
        /// FixtureRemoveAndDeleteFilter detaches and deletes it in one call, while DeleteFilter
        /// deletes one that was never attached.
        /// </summary>
        [Serializable]
        public struct CCFilterHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCFilterHandle x, CCFilterHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCFilterHandle x, CCFilterHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCFilterHandle && (IntPtr) Value == ((CCFilterHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCFilterHandle Null = new CCFilterHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a material created by MaterialCreate. A form refers to it through
        /// FormSetMaterial, and ProjectAddMaterial adds it to the project.
        /// </summary>
        [Serializable]
        public struct CCMaterialHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCMaterialHandle x, CCMaterialHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCMaterialHandle x, CCMaterialHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCMaterialHandle && (IntPtr) Value == ((CCMaterialHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCMaterialHandle Null = new CCMaterialHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a form such as a box. FormGetType tells which kind it is, and the Form
        /// wrappers set visibility, shadows, transformation, selection and material.
        /// </summary>
        [Serializable]
        public struct CCFormHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCFormHandle x, CCFormHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCFormHandle x, CCFormHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCFormHandle && (IntPtr) Value == ((CCFormHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCFormHandle Null = new CCFormHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Handle to a truss section. The CCTruss externs create it by CCTrussType, set its
        /// dimensions and transformation, and list trusses through projects and groups.
        /// </summary>
        [Serializable]
        public struct CCTrussHandle
        {
            private IntPtr Value;

            /// <summary>Comparison operator.</summary>
            public static bool operator ==(CCTrussHandle x, CCTrussHandle y)
            {
                return (IntPtr) x.Value == y.Value;
            }

            /// <summary>Comparison operator.</summary>
            public static bool operator !=(CCTrussHandle x, CCTrussHandle y)
            {
                return !(x == y);
            }

            /// <summary>Object comparison.</summary>
            public override bool Equals(object obj)
            {
                return obj is CCTrussHandle && (IntPtr) Value == ((CCTrussHandle) obj).Value;
            }

            /// <summary>Get hashcode.</summary>
            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }

            /// <summary>Null value.</summary>
            public static CCTrussHandle Null = new CCTrussHandle {Value = new IntPtr(0)};
        }

        /// <summary>
        /// Owns at most one native string, built lazily from a managed string. The native copy is
        /// made on the first conversion to CCStringHandle and cached, so passing the same CCString
        /// to several calls reuses one handle. Dispose deletes it and clears the cache.
        /// </summary>
        public class CCString : IDisposable
        {
            /// <summary>
            /// Stays Null until the first conversion to CCStringHandle. A non-Null value means this
            /// object owns a native string that Dispose must delete.
            /// </summary>
            private CCStringHandle handle = CCStringHandle.Null;
            /// <summary>
            /// The managed text, never changed after construction. Each native copy is built from
            /// it.
            /// </summary>
            private string value = String.Empty;

            /// <summary>Constructor.</summary>
            public CCString(string value)
            {
                this.value = value;
            }

            /// <summary>
            /// Returns the managed text, not the native copy, so this conversion works both before
            /// and after Dispose.
            /// </summary>
            public static implicit operator String(CCString d)
            {
                return d.value;
            }

            /// <summary>Impliciltly cast from String.</summary>
            public static implicit operator CCString(string d)
            {
                // Each conversion builds a new wrapper, so a cast such as (CCString)path at the
                // head of a using block gives that block sole ownership of the native string it
                // creates later.
                return new CCString(d);
            }

            public static implicit operator CCStringHandle(CCString d)
            {
                // Creates the native string only on first use. If CCStringCreate fails it returns
                // Null, so this call hands back Null and the next conversion tries again.
                if (d.handle == CCStringHandle.Null)
                    d.handle = CCStringCreate((string) d);
                return d.handle;
            }

            /// <summary>Dispose function.</summary>
            public void Dispose()
            {
                // The Null check lets Dispose run more than once and skips the native call when no
                // handle was ever made.
                if (handle != CCStringHandle.Null)
                {
                    CCStringDelete(handle);
                    // Resetting to Null keeps a second Dispose from deleting the same native
                    // string twice, and lets a later conversion create a fresh one.
                    handle = CCStringHandle.Null;
                }
            }
        }

        /// <summary>
        /// Three 16-bit parts with no padding, six bytes in all, matching the native version record
        /// filled by CCProjectGetFileSerializationVersion and CCLibraryGetVersion.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CCVersion
        {
            public UInt16 major;
            public UInt16 minor;
            public UInt16 update;

            /// <summary>Equality operator.</summary>
            public static bool operator ==(CCVersion a, CCVersion b)
            {
                // Equal only when all three parts match. There is no ordering operator, so
                // deciding newer or older means comparing major, then minor, then update.
                return a.major == b.major && a.minor == b.minor && a.update == b.update;
            }

            /// <summary>Inequality operator.</summary>
            public static bool operator !=(CCVersion a, CCVersion b)
            {
                return !(a == b);
            }

            /// <summary>Override equality comparison.</summary>
            public override bool Equals(Object obj)
            {
                return obj is CCVersion && this == (CCVersion) obj;
            }

            /// <summary>Override hash code.</summary>
            public override int GetHashCode()
            {
                // Combines the parts with the 17 and 31 scheme. A UInt16 hashes to its own value,
                // so version 1.2.3 gives ((17*31+1)*31+2)*31+3 = 507473.
                int hash = 17;
                hash = hash * 31 + major.GetHashCode();
                hash = hash * 31 + minor.GetHashCode();
                hash = hash * 31 + update.GetHashCode();
                return hash;
            }
        };

        /// <summary>
        /// Sixteen bytes with no padding, split as one 32-bit field, two 16-bit fields and eight
        /// single bytes, the same grouping a Guid uses. CCUuidFromGuid and CCUuidToGuid convert
        /// between the two.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CCUuid
        {
            public UInt32 data1;
            public UInt16 data2;
            public UInt16 data3;
            /// <summary>
            /// The last eight bytes are separate fields rather than an array, so the struct stays
            /// blittable and passes by ref or out without a MarshalAs attribute.
            /// </summary>
            public byte data4_0;
            public byte data4_1;
            public byte data4_2;
            public byte data4_3;
            public byte data4_4;
            public byte data4_5;
            public byte data4_6;
            public byte data4_7;

            /// <summary>Equality operator.</summary>
            public static bool operator ==(CCUuid x, CCUuid y)
            {
                // Every field must match, so all sixteen bytes take part in the comparison.
                return x.data1 == y.data1 && x.data2 == y.data2 && x.data3 == y.data3 && x.data4_0 == y.data4_0 &&
                       x.data4_1 == y.data4_1 && x.data4_2 == y.data4_2 && x.data4_3 == y.data4_3 &&
                       x.data4_4 == y.data4_4 && x.data4_5 == y.data4_5 && x.data4_6 == y.data4_6 &&
                       x.data4_7 == y.data4_7;
            }

            /// <summary>Equality operator.</summary>
            public static bool operator !=(CCUuid x, CCUuid y)
            {
                return !(x == y);
            }

            /// <summary>Override equality comparison.</summary>
            public override bool Equals(Object obj)
            {
                return obj is CCUuid && this == (CCUuid) obj;
            }

            /// <summary>Override hash code.</summary>
            public override int GetHashCode()
            {
                // Same 17 and 31 combination over all eleven fields. Equals compares exactly these
                // fields, so equal identifiers always hash alike.
                int hash = 17;
                hash = hash * 31 + data1.GetHashCode();
                hash = hash * 31 + data2.GetHashCode();
                hash = hash * 31 + data3.GetHashCode();
                hash = hash * 31 + data4_0.GetHashCode();
                hash = hash * 31 + data4_1.GetHashCode();
                hash = hash * 31 + data4_2.GetHashCode();
                hash = hash * 31 + data4_3.GetHashCode();
                hash = hash * 31 + data4_4.GetHashCode();
                hash = hash * 31 + data4_5.GetHashCode();
                hash = hash * 31 + data4_6.GetHashCode();
                hash = hash * 31 + data4_7.GetHashCode();
                return hash;
            }
        };

        /// <summary>
        /// Three floats passed by ref and out to the camera, transformation and distance externs.
        /// Without a StructLayout attribute, C#'s default sequential layout gives 12 bytes in x, y,
        /// z order.
        /// </summary>
        [Serializable]
        public struct CCCoordinate
        {
            public float x;
            public float y;
            public float z;

            /// <summary>Equality operator.</summary>
            public static bool operator ==(CCCoordinate a, CCCoordinate b)
            {
                // Exact float comparison: 1.0f and 1.0000001f differ, and a NaN component makes a
                // coordinate unequal even to itself.
                return a.x == b.x && a.y == b.y && a.z == b.z;
            }

            /// <summary>Inequality operator.</summary>
            public static bool operator !=(CCCoordinate a, CCCoordinate b)
            {
                return !(a == b);
            }

            /// <summary>Override equality comparison.</summary>
            public override bool Equals(Object obj)
            {
                return obj is CCCoordinate && this == (CCCoordinate) obj;
            }

            /// <summary>Override hash code.</summary>
            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * 31 + x.GetHashCode();
                hash = hash * 31 + y.GetHashCode();
                hash = hash * 31 + z.GetHashCode();
                return hash;
            }
        };

        /// <summary>
        /// Same shape as CCCoordinate but holds one angle per axis.
        /// TransformationFromPositionAndAngles and AnglesFromTransformation convert between these
        /// and a CCTransformation.
        /// </summary>
        [Serializable]
        public struct CCAngles
        {
            public float x;
            public float y;
            public float z;

            /// <summary>Equality operator.</summary>
            public static bool operator ==(CCAngles a, CCAngles b)
            {
                return a.x == b.x && a.y == b.y && a.z == b.z;
            }

            /// <summary>Inequality operator.</summary>
            public static bool operator !=(CCAngles a, CCAngles b)
            {
                return !(a == b);
            }

            /// <summary>Override equality comparison.</summary>
            public override bool Equals(Object obj)
            {
                return obj is CCAngles && this == (CCAngles) obj;
            }

            /// <summary>Override hash code.</summary>
            public override int GetHashCode()
            {
                // Same combination as CCCoordinate, so an angles value and a coordinate with equal
                // components hash alike. Equals still tells them apart by type.
                int hash = 17;
                hash = hash * 31 + x.GetHashCode();
                hash = hash * 31 + y.GetHashCode();
                hash = hash * 31 + z.GetHashCode();
                return hash;
            }
        };

        /// <summary>
        /// One parameter of a blueprint fixture, packed with no padding to match the native record.
        /// Its ranges live in unmanaged memory that this struct allocates through the
        /// parameterRanges setter and frees in Dispose.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CCFixtureBlueprintParameter : IDisposable
        {
            /// <summary>
            /// Names what the parameter's channels control, as a CCFixtureBlueprintParameterType
            /// marshaled as a 32-bit integer.
            /// </summary>
            public CCFixtureBlueprintParameterType type;

            /// <summary>
            /// Channel carrying the most significant byte of the parameter's value. lsbDmxChannel
            /// below carries the least significant byte.
            /// </summary>
            public UInt16 msbDmxChannel;

            public UInt16 lsbDmxChannel;

            // Number of elements in the parameterRanges C array
            public UInt16 parameterRangeCount;

            // CCFixtureBlueprintParameterRange*
            // IntPtr instead of Array because Array requires MarshalAs attribute
            private IntPtr _parameterRanges;

            /// <summary>
            /// Write-only property: the managed array is copied into one unmanaged block and only
            /// the pointer is kept, so the struct stays blittable. parameterRangeCount is not
            /// updated here; the caller sets it to the same length.
            /// </summary>
            public CCFixtureBlueprintParameterRange[] parameterRanges
            {
                set
                {
                    // Frees the block from any earlier assignment first, so reassigning replaces
                    // the old block instead of leaving it allocated.
                    if (_parameterRanges != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(_parameterRanges);
                        _parameterRanges = IntPtr.Zero;
                    }

                    // An empty array leaves the pointer at zero, so the native side sees no range
                    // data.
                    if (value.Length > 0)
                    {
                        // For 3 ranges of S bytes each, 3*S bytes are allocated and element i is
                        // written at offset i*S. This gives the contiguous C array the native side
                        // indexes.
                        int parameterRangeSize = Marshal.SizeOf(typeof(CCFixtureBlueprintParameterRange));
                        _parameterRanges = Marshal.AllocHGlobal(value.Length * parameterRangeSize);
                        for (int i = 0; i < value.Length; ++i)
                        {
                            // fDeleteOld is false because the block is fresh from AllocHGlobal and
                            // holds no earlier structure whose contents would need releasing.
                            Marshal.StructureToPtr(value[i], _parameterRanges + i * parameterRangeSize, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Frees the range block and zeroes the pointer. Every copy of this struct carries the
            /// same pointer, so only one copy may be disposed, and the others must not be passed to
            /// the library afterwards.
            /// </summary>
            public void Dispose()
            {
                if (_parameterRanges != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_parameterRanges);
                    _parameterRanges = IntPtr.Zero;
                }
            }
        };

        /// <summary>
        /// Describes a fixture for CCFixtureCreateWithBlueprint, packed with no padding. Its
        /// parameter array lives in unmanaged memory that this struct owns, while each parameter's
        /// ranges stay owned by that parameter.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CCFixtureBlueprint : IDisposable
        {

            /// <summary>
            /// make and name are native string handles. They must come from CCStringCreate or a
            /// live CCString and still be valid when the blueprint is passed to the library.
            /// </summary>
            public CCStringHandle make;

            public CCStringHandle name;

            public float panRange;

            public float tiltRange;

            public float beamIntensity;

            public float beamAngle;

            public CCFixtureBlueprintBeamType beamType;

            public float weight;

            /// <summary>
            /// Marshaled inline as a fixed block of five CCColour entries, four bytes each, so the
            /// record is not blittable and is copied when passed to the library.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public CCColour[] colours;

            public UInt16 dmxFootprint;

            // Number of elements in the parameters C array
            public UInt16 parameterCount;

            // CCFixtureBlueprintParameter*
            // IntPtr instead of Array because Array requires MarshalAs attribute
            private IntPtr _parameters;

            /// <summary>
            /// Each element is copied with StructureToPtr, which copies its _parameterRanges
            /// pointer as well. The ranges are therefore shared, not duplicated: each element still
            /// has to be disposed to free them. parameterCount must be set by the caller to
            /// value.Length.
            /// </summary>
            public CCFixtureBlueprintParameter[] parameters
            {
                set
                {
                    if (_parameters != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(_parameters);
                        _parameters = IntPtr.Zero;
                    }

                    if (value.Length > 0)
                    {
                        // Marshal.SizeOf gives the packed native size of one parameter, which is
                        // the stride between elements in the block.
                        int parameterSize = Marshal.SizeOf(typeof(CCFixtureBlueprintParameter));
                        _parameters = Marshal.AllocHGlobal(value.Length * parameterSize);
                        for (int i = 0; i < value.Length; ++i)
                        {
                            Marshal.StructureToPtr(value[i], _parameters + i * parameterSize, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Frees only the outer parameter block. The ranges each parameter points to remain
            /// with those parameter structs, and the same rule about copies sharing one pointer
            /// applies.
            /// </summary>
            public void Dispose()
            {
                if (_parameters != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_parameters);
                    _parameters = IntPtr.Zero;
                }
            }
        };

        /// <summary>
        /// One span of DMX values within a parameter, from dmxStart to dmxEnd. type says whether
        /// the colour field, the image field or neither applies. It owns no memory: image is a
        /// handle held elsewhere.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CCFixtureBlueprintParameterRange
        {
            public UInt16 dmxStart;

            public UInt16 dmxEnd;

            public CCFixtureBlueprintParameterRangeType type;

            public CCColour colour;

            public CCImageHandle image;
        };

        /// <summary>Enumerated type for the statuses of every API.</summary>
        public enum CCResult
        {
            /// <summary>
            /// Success is 0, so a zero return from any extern means the call worked.
            /// </summary>
            Success = 0,
            /// <summary>
            /// ThrowExceptionForCCResult turns ArgumentError and ArgumentTypeError into
            /// ArgumentException and every other failure code into CaptureComponentException.
            /// </summary>
            ArgumentError = 1,
            ArgumentTypeError = 2,
            /// <summary>
            /// Generic failure with no dedicated message. ThrowExceptionForCCResult sends it to its
            /// default branch, so it is reported with the unknown-error text.
            /// </summary>
            Error = 3,
            APIVersionError = 4,
            GraphicsError = 5,
            FileTypeOrVersionError = 6,
            NotInLibraryError = 7
        };

        /// <summary>
        /// Picks which field of CCFixtureBlueprintParameterRange applies. Values are 0, 1 and 2 in
        /// declaration order and are marshaled as 32-bit integers.
        /// </summary>
        public enum CCFixtureBlueprintParameterRangeType
        {
            Empty,
            Colour,
            Image
        };

        /// <summary>
        /// Values are implicit: 0 for White up to 9 for Iris. Inserting a member shifts every later
        /// value and changes the numbers the native side receives.
        /// </summary>
        public enum CCFixtureBlueprintParameterType
        {
            White,
            Colour1,
            Colour2,
            Colour3,
            Colour4,
            Colour5,
            Pan,
            Tilt,
            Wheel,
            Iris
        };

        /// <summary>
        /// Implicit values 0 and 1, read by the native side from CCFixtureBlueprint's beamType
        /// field.
        /// </summary>
        public enum CCFixtureBlueprintBeamType
        {
            Profile,
            LED
        };

        /// <summary>
        /// Numbering starts at 1, so the default value 0 of a CCRenderingQuality variable names no
        /// member. ProjectSetRenderingSettings passes the value through unchanged.
        /// </summary>
        public enum CCRenderingQuality
        {
            Quality = 1,
            Balanced = 2,
            Performance = 3,
            Simple = 4,
        };

        /// <summary>
        /// Count equals the number of members declared before it, and FormGetType starts from
        /// Unsupported until the extern overwrites it.
        /// </summary>
        public enum CCFormType
        {
            Unsupported = 0,
            Box = 1,
            Mesh = 2,
            Count = 3,
        };

        /// <summary>
        /// FixtureGetClass starts from Lighting (0) and returns whatever value the extern writes.
        /// </summary>
        public enum CCFixtureClass
        {
            Lighting = 0,
            Shape = 1,
            Motion = 2,
            WaterJet = 3
        };

        /// <summary>
        /// Selects the reference frame for the fixture transformation externs.
        /// FixtureGetTransformation and FixtureSetTransformation pass it through unchanged.
        /// </summary>
        public enum CCFixtureTransformationSpace
        {
            Native = 0,
            PanHome = 1
        };

        /// <summary>
        /// Passed by ViewSetCameraResizingMode, which takes one of these three values, 0 to 2.
        /// </summary>
        public enum CCViewCameraResizingMode
        {
            Width = 0,
            Average = 1,
            Height = 2,
        }

        /// <summary>
        /// Unsupported is 0, so a zeroed truss type reads as unsupported.
        /// </summary>
        public enum CCTrussType
        {
            Unsupported = 0,
            BarSection = 1,
            LadderSection = 2,
            TriangleSection = 3,
            BoxSection = 4,
        };

        /// <summary>
        /// Pixel layout argument of CCImageSetPixelData and CCImageGetPixelData.
        /// </summary>
        public enum CCImagePixelFormat
        {
            RGB = 0,
            RGBA = 1,
        };

        /// <summary>
        /// Passed as the type argument of CCViewSelectSingleObjectAt and
        /// CCViewSelectMultipleObjectsIn, together with a filter byte built from the constants
        /// below.
        /// </summary>
        public enum CCSelectionType
        {
            Clean = 0,
            Toggle = 1,
            Add = 2,
        };

        /// <summary>
        /// Bit flags for the filter byte of the view selection externs. OR them together: Fixtures
        /// | Truss gives 0x05, which limits selection to fixtures and trusses, while All sets every
        /// bit.
        /// </summary>
        public const byte CCViewSelectionFilter_Fixtures = 0x01;
        public const byte CCViewSelectionFilter_Forms = 0x02;
        public const byte CCViewSelectionFilter_Truss = 0x04;
        public const byte CCViewSelectionFilter_All = 0xFF;

        /// <summary>
        /// Four bytes in r, g, b, a order. The colour setters pass it by ref and the getters fill
        /// it by out.
        /// </summary>
        [Serializable]
        public struct CCColour
        {
            public byte r;
            public byte g;
            public byte b;
            public byte a;
        }

        /// <summary>
        /// Sixteen floats of a 4x4 matrix stored row by row: the four columns of row 0 come first,
        /// then row 1, and so on, 64 bytes in all. The native side reads the fields by position, so
        /// reordering them changes the matrix it sees.
        /// </summary>
        [Serializable]
        public struct CCTransformation
        {
            public float col0Row0;
            public float col1Row0;
            public float col2Row0;
            public float col3Row0;

            public float col0Row1;
            public float col1Row1;
            public float col2Row1;
            public float col3Row1;

            public float col0Row2;
            public float col1Row2;
            public float col2Row2;
            public float col3Row2;

            public float col0Row3;
            public float col1Row3;
            public float col2Row3;
            public float col3Row3;
        }

        /// <summary>
        /// Three floats, passed by ref to CCBoxFormSetDimensions and filled by out from
        /// CCBoxFormGetDimensions.
        /// </summary>
        [Serializable]
        public struct CCBoxFormDimensions
        {
            public float width;
            public float height;
            public float depth;
        }

        /// <summary>
        /// Five floats in the order shown, passed to CCTrussSetDimensions and read back by
        /// CCTrussGetDimensions.
        /// </summary>
        [Serializable]
        public struct CCTrussDimensions
        {
            public float tubeDiameter;
            public float braceDiameter;
            public float width;
            public float height;
            public float length;
        }        
        
        /// <summary>
        /// Calls ExceptionManager.Initialise. When it is called through a proxy, this runs in the
        /// AppDomain that hosts the Component.
        /// </summary>
        internal void InitialiseExceptionManager()
        {
            ExceptionManager.Initialise();
        }
        
        /// <summary>
        /// Starts the native library. The path becomes a native string for the duration of the
        /// call, ApiVersion goes with it, and the false argument switches networking off.
        /// </summary>
        internal void InitialiseLibrary(string path)
        {
            using (var pathCCString = new CCString(path))
            {
                // The CCString converts implicitly to CCStringHandle here, which creates the
                // native string. The end of the using block deletes it once CCLibraryInitialize
                // has returned. Like most wrappers below, the CCResult and a label naming the
                // wrapper go to ComponentExtension.CheckResult.
                ComponentExtension.CheckResult(CCLibraryInitialize(ApiVersion, pathCCString, false),
                    "InitialiseLibrary");
            }
        }
        
        internal void SetSelectionColour(CCViewHandle view, CCColour colour)
        {
           // colour is passed by ref to match the native pointer parameter. It is the method's own
           // copy, so the caller's value never changes.
           ComponentExtension.CheckResult(CCViewSetSelectionColour(view, ref colour), "SetSelectionColour");
        }
        
        /// <summary>
        /// Turns a managed Guid into the native identifier by formatting it as text and parsing it
        /// with CCUuidFromString, then creates a fixture of that type against the project. Adding
        /// it to the project is a separate call, ProjectAddFixture.
        /// </summary>
        internal CCFixtureHandle CreateFixtureByTypeIdentifier(CCProjectHandle projectHandle, Guid fixtureTypeId)
        {
            var cFixtureTypeId = new Component.CCUuid();
            // Guid.ToString() gives the 36-character hyphenated form. Its native string exists
            // only inside this using block, which ends before the fixture is created.
            using (var str = (Component.CCString)fixtureTypeId.ToString())
            {
                ComponentExtension.CheckResult(CCUuidFromString(str, out cFixtureTypeId), "CreateFixtureByTypeIdentifier");
            }
            //Create a fixtrue object from the projecthandle and fixture id
            var fixture = Component.CCFixtureHandle.Null;
            // The parsed identifier is passed by ref as a pointer to its 16 bytes. The fixture
            // handle starts as Null and comes back through the out parameter.
            ComponentExtension.CheckResult(Component.CCFixtureCreateByTypeIdentifier(projectHandle, ref cFixtureTypeId, out fixture), "CreateFixtureByTypeIdentifier");
            return fixture;
        }
        
        /// <summary>
        /// Forwards to CCProjectBeginModify. ProjectEndModify below forwards to the matching end
        /// call for the same project handle.
        /// </summary>
        internal void ProjectBeginModify(CCProjectHandle projectHandle)
        {
            ComponentExtension.CheckResult(CCProjectBeginModify(projectHandle), "ProjectBeginModify");
        }
        
        internal void ProjectEndModify(CCProjectHandle projectHandle)
        {
            ComponentExtension.CheckResult(CCProjectEndModify(projectHandle), "ProjectEndModify");
        }
        
        /// <summary>
        /// Starts from CCProjectHandle.Null so the local is defined, although the extern's out
        /// parameter always overwrites it.
        /// </summary>
        internal CCProjectHandle ProjectCreate()
        {
           var newProjectHandle = Component.CCProjectHandle.Null;
           ComponentExtension.CheckResult(Component.CCProjectCreate(out newProjectHandle), "ProjectCreate");
           return newProjectHandle;
        }
        
        /// <summary>
        /// Creates a material against the project. ProjectAddMaterial is the separate call that
        /// adds it, and FormSetMaterial attaches it to a form.
        /// </summary>
        internal CCMaterialHandle MaterialCreate(CCProjectHandle projectHandle)
        {
            var materialHandle = Component.CCMaterialHandle.Null;
            ComponentExtension.CheckResult(Component.CCMaterialCreate(projectHandle, out materialHandle), "MaterialCreate");
            return materialHandle;
        }
        
        /// <summary>
        /// Reads the native identifier and converts it with CCUuidToGuid, which rebuilds the Guid
        /// from the same byte order that CCUuidFromGuid reads.
        /// </summary>
        internal Guid MaterialGetIdentifier(CCMaterialHandle handle)
        {
            var material = new Component.CCUuid();
            ComponentExtension.CheckResult(CCMaterialGetIdentifier(handle, out material), "MaterialGetIdentifier");
            return CCUuidToGuid(material);
        }
        
        /// <summary>
        /// Adds an already created material to the project. ProjectRemoveAndDeleteMaterial takes
        /// the same pair of handles to reverse it and delete the material.
        /// </summary>
        internal void ProjectAddMaterial(CCProjectHandle projectHandle, CCMaterialHandle handle)
        {
            ComponentExtension.CheckResult(CCProjectAddMaterial(projectHandle, handle), "ProjectAddMaterial");
        }
        
        internal void ProjectRemoveAndDeleteMaterial(CCProjectHandle projectHandle, CCMaterialHandle handle)
        {
            ComponentExtension.CheckResult(CCProjectRemoveAndDeleteMaterial(projectHandle, handle), "ProjectRemoveAndDeleteMaterial");
        }
        
        /// <summary>
        /// The dimensions are passed by ref, so the native side receives a pointer to the three
        /// floats. The caller's struct is not changed.
        /// </summary>
        internal void BoxFormSetDimensions(CCFormHandle CCHandle, CCBoxFormDimensions boxFormDimensions)
        {
           ComponentExtension.CheckResult(CCBoxFormSetDimensions(CCHandle, ref boxFormDimensions), "BoxFormSetDimensions");
        }
        
        /// <summary>
        /// Same identifier path as MaterialGetIdentifier: a native CCUuid converted to a Guid by
        /// CCUuidToGuid.
        /// </summary>
        internal Guid FormGetIdentifier(CCFormHandle handle)
        {
            var formId = new Component.CCUuid();
            ComponentExtension.CheckResult(CCFormGetIdentifier(handle, out formId), "FormGetIdentifier");
            return CCUuidToGuid(formId);
        }
        
        /// <summary>
        /// Adds a form created by BoxFormCreate to the project. ProjectRemoveAndDeleteForm reverses
        /// it.
        /// </summary>
        internal void ProjectAddForm(CCProjectHandle projectHandle, CCFormHandle handle)
        {
            ComponentExtension.CheckResult(CCProjectAddForm(projectHandle, handle), "ProjectAddForm");
        }
        
        /// <summary>
        /// The bool goes to an extern marked I1, so it reaches the library as a single byte.
        /// </summary>
        internal void FormSetHidden(CCFormHandle formHandle, bool hidden)
        {
            ComponentExtension.CheckResult(CCFormSetHidden(formHandle, hidden), "FormSetHidden");
        }
        
        /// <summary>
        /// Same one-byte bool marshaling as FormSetHidden.
        /// </summary>
        internal void FormSetCastsShadows(CCFormHandle formHandle, bool castsShadows)
        {
            ComponentExtension.CheckResult(CCFormSetCastsShadows(formHandle, castsShadows), "FormSetCastsShadows");
        }
        
        /// <summary>
        /// The matrix goes by ref as a pointer to its 64 bytes. TransformationFromPositionAndAngles
        /// can build one from a position and angles.
        /// </summary>
        internal void FormSetTransformation(CCFormHandle formHandle, CCTransformation transform)
        {
            ComponentExtension.CheckResult(CCFormSetTransformation(formHandle, ref transform), "FormSetTransformation");
        }
        
        /// <summary>
        /// Same one-byte bool marshaling as FormSetHidden.
        /// </summary>
        internal void FormSetSelected(CCFormHandle formHandle, bool Selected)
        {
            ComponentExtension.CheckResult(CCFormSetSelected(formHandle, Selected), "FormSetSelected");
        }
        
        /// <summary>
        /// Assigns a material created by MaterialCreate. FormGetMaterial returns the handle
        /// currently assigned.
        /// </summary>
        internal void FormSetMaterial(CCFormHandle formHandle, CCMaterialHandle materialHandle)
        {
            ComponentExtension.CheckResult(CCFormSetMaterial(formHandle, materialHandle), "FormSetMaterial");
        }
        
        /// <summary>
        /// Opens a view on the project inside the given host window. passOnMouseMessages is fixed
        /// to true, and the returned handle is later given to ViewClose.
        /// </summary>
        internal CCViewHandle ViewOpen(CCProjectHandle projectHandle, IntPtr hostWindowHandle)
        {
            var viewHandle = CCViewHandle.Null;
            ComponentExtension.CheckResult(CCViewOpen(projectHandle, hostWindowHandle, true, out viewHandle), "ViewOpen");
            return viewHandle;
        }
        
        /// <summary>
        /// live starts false and is overwritten by the out parameter. The extern's I1 attribute
        /// reads the native value as a one-byte bool.
        /// </summary>
        internal bool ViewGetLive(CCViewHandle CCHandle)
        {
            var live = false;
            ComponentExtension.CheckResult(CCViewGetLive(CCHandle, out live), "ViewGetLive");
            return live;
        }
        
        /// <summary>
        /// The matching setter. The flag goes through as a one-byte bool.
        /// </summary>
        internal void ViewSetLive(CCViewHandle CCHandle, bool live)
        {
            ComponentExtension.CheckResult(CCViewSetLive(CCHandle, live), "ViewSetLive");
        }
        
        /// <summary>
        /// Forwards the six live-rendering settings in the order the extern declares them.
        /// Reordering the arguments here would silently swap values, because four of them are
        /// floats.
        /// </summary>
        internal void ViewSetLiveParameters(CCViewHandle CCHandle, float hueClamp, float bloomAmount, bool automaticExposure, float exposureAdjustment, float fillLighting, float ambientLighting)
        {
            ComponentExtension.CheckResult(CCViewSetLiveParameters(CCHandle, hueClamp,bloomAmount,automaticExposure, exposureAdjustment, fillLighting,ambientLighting),"ViewSetLiveParameters");
        }
        
        /// <summary>
        /// The flag reaches the library as a one-byte bool through the extern's I1 attribute.
        /// </summary>
        internal void ViewSetShowDiagnostics(CCViewHandle CCHandle, bool showDiagnostics)
        {
            ComponentExtension.CheckResult(CCViewSetShowDiagnostics(CCHandle, showDiagnostics),"ViewSetShowDiagnostics");
        }
        
        /// <summary>
        /// The camera movement wrappers pass their deltas straight through; no scaling or clamping
        /// is applied here.
        /// </summary>
        internal void ViewPanorateCamera(CCViewHandle CCHandle, float dx, float dy)
        {
            ComponentExtension.CheckResult(CCViewPanorateCamera(CCHandle, dx, dy), "ViewPanorateCamera");
        }
        
        /// <summary>
        /// increment goes to the extern's dz parameter unchanged.
        /// </summary>
        internal void ViewZoomCameraToFocus(CCViewHandle CCHandle, float increment)
        {
            ComponentExtension.CheckResult(CCViewZoomCameraToFocus(CCHandle, increment), "ViewZoomCameraToFocus");
        }
        
        /// <summary>
        /// Same pass-through as ViewPanorateCamera, with dx and dy in that order.
        /// </summary>
        internal void ViewRotateCameraAroundFocus(CCViewHandle CCHandle, float dx, float dy)
        {
            ComponentExtension.CheckResult(CCViewRotateCameraAroundFocus(CCHandle,dx,dy), "ViewRotateCameraAroundFocus");
        }
        
        /// <summary>
        /// Same pass-through; it differs from ViewRotateCameraAroundFocus only in the extern it
        /// calls.
        /// </summary>
        internal void ViewRotateFocusAroundCamera(CCViewHandle CCHandle, float dx, float dy)
        {
            ComponentExtension.CheckResult(CCViewRotateFocusAroundCamera(CCHandle, dx, dy), "ViewRotateFocusAroundCamera");
        }
        
        /// <summary>
        /// The enum travels as a 32-bit integer, 0 to 2.
        /// </summary>
        internal void ViewSetCameraResizingMode(CCViewHandle CCHandle, CCViewCameraResizingMode resizingMode)
        {
            ComponentExtension.CheckResult(CCViewSetCameraResizingMode(CCHandle, resizingMode), "ViewSetCameraResizingMode");
        }
        
        /// <summary>
        /// Returns position as Item1 and focus as Item2, the order in which the extern fills them.
        /// ViewSetCameraPositionAndFocus takes them in the same order.
        /// </summary>
        internal Tuple<Component.CCCoordinate,Component.CCCoordinate> ViewGetCameraPositionAndFocus(CCViewHandle CCHandle)
        {
            CCCoordinate position;
            CCCoordinate focus;
            ComponentExtension.CheckResult(CCViewGetCameraPositionAndFocus(CCHandle, out position, out focus), "ViewGetCameraPositionAndFocus");
            return new Tuple<Component.CCCoordinate, Component.CCCoordinate>(position, focus);
        }
        
        /// <summary>
        /// Both coordinates go by ref as pointers. The method works on its own copies, so the
        /// caller's values stay unchanged.
        /// </summary>
        internal void ViewSetCameraPositionAndFocus(CCViewHandle CCHandle, CCCoordinate position, CCCoordinate focusPosition)
        {
            ComponentExtension.CheckResult(CCViewSetCameraPositionAndFocus(CCHandle,ref position,ref focusPosition), "ViewSetCameraPositionAndFocus");
        }
        
        /// <summary>
        /// fps starts at 0 and is replaced by the extern's out value.
        /// </summary>
        internal uint ViewGetFrameRate(CCViewHandle CCHandle)
        {
            var fps = 0u;
            ComponentExtension.CheckResult(CCViewGetFrameRate(CCHandle, out fps), "ViewGetFrameRate");
            return fps;
        }
        
        /// <summary>
        /// Returns the native window handle the library reports for the view, as an IntPtr.
        /// </summary>
        internal IntPtr ViewGetWindowHandle(CCViewHandle CCHandle)
        {
            var windowHandle = IntPtr.Zero;
            ComponentExtension.CheckResult(CCViewGetWindowHandle(CCHandle, out windowHandle), "ViewGetWindowHandle");
            return windowHandle;
        }
        
        /// <summary>
        /// Passes the colour by ref, like SetSelectionColour, so the caller's copy is left as it
        /// was.
        /// </summary>
        internal void MaterialSetColour(CCMaterialHandle CCHandle, CCColour colour)
        {
            ComponentExtension.CheckResult(CCMaterialSetColour(CCHandle, ref colour), "MaterialSetColour");
        }
        
        /// <summary>
        /// transparency starts at 0 and is replaced by the value the extern writes.
        /// </summary>
        internal float MaterialGetTransparency(CCMaterialHandle CCHandle)
        {
            float transparency = 0f;
            ComponentExtension.CheckResult(CCMaterialGetTransparency(CCHandle, out transparency), "MaterialGetTransparency");
            return transparency;
        }
        
        /// <summary>
        /// The float is passed by value. MaterialGetTransparency reads it back.
        /// </summary>
        internal void MaterialSetTransparency(CCMaterialHandle CCHandle, float transparency)
        {
            ComponentExtension.CheckResult(CCMaterialSetTransparency(CCHandle, transparency), "MaterialSetTransparency");
        }
        
        /// <summary>
        /// Passes the quality enum, numbered from 1, as a 32-bit integer.
        /// </summary>
        internal void ProjectSetRenderingSettings(CCProjectHandle handle, CCRenderingQuality quality)
        {
            ComponentExtension.CheckResult(CCProjectSetRenderingSettings(handle, quality), "ProjectSetRenderingSettings");
        }
        
        /// <summary>
        /// Calls CCLibraryCleanup, the counterpart of the CCLibraryInitialize call made in
        /// InitialiseLibrary.
        /// </summary>
        internal void LibraryCleanup()
        {
            ComponentExtension.CheckResult(CCLibraryCleanup(), "LibraryCleanup");
        }
        
        /// <summary>
        /// Creates a box form against the project. Its size is set through BoxFormSetDimensions,
        /// and ProjectAddForm adds it to the project.
        /// </summary>
        internal CCFormHandle BoxFormCreate(CCProjectHandle projectHandle)
        {
            var newFormHandle = CCFormHandle.Null;
            ComponentExtension.CheckResult(CCBoxFormCreate(projectHandle, out newFormHandle), "BoxFormCreate");
            return newFormHandle;
        }
        
        /// <summary>
        /// dims needs no initial value because the extern's out parameter assigns it.
        /// </summary>
        internal CCBoxFormDimensions BoxFormGetDimensions(CCFormHandle handle)
        {
            CCBoxFormDimensions dims;
            ComponentExtension.CheckResult(CCBoxFormGetDimensions(handle, out dims), "BoxFormGetDimensions");
            return dims;
        }
        
        /// <summary>
        /// Deletes the project behind the handle. Handles to objects inside it are not cleared by
        /// this wrapper.
        /// </summary>
        internal void ProjectDelete(CCProjectHandle projectHandle)
        {
            ComponentExtension.CheckResult(CCProjectDelete(projectHandle), "ProjectDelete");
        }
        
        /// <summary>
        /// Returns the file serialization version as a six-byte CCVersion. Compare it with == or
        /// check the parts in order.
        /// </summary>
        internal CCVersion GetFileSerializationVersion(CCProjectHandle projectHandle)
        {
            CCVersion fileVersion;
            ComponentExtension.CheckResult(CCProjectGetFileSerializationVersion(projectHandle, out fileVersion), "GetFileSerializationVersion");
            return fileVersion;
        }
        
        /// <summary>
        /// dmxData is marshaled as a pointer to its first byte, with channelCount passed
        /// separately, so the array must hold at least channelCount bytes. For firstChannel 1 and
        /// channelCount 3, dmxData needs at least three entries.
        /// </summary>
        internal void UniverseSetLevels(CCUniverseHandle universeHandle, ushort firstChannel, ushort channelCount, byte[] dmxData)
        {
            ComponentExtension.CheckResult(CCUniverseSetLevels(universeHandle, firstChannel, channelCount, dmxData), "UniverseSetLevels");
        }
        
        /// <summary>
        /// The name becomes a native string only for the duration of CCUniverseCreate.
        /// ProjectAddUniverse is the separate call that adds the universe to a project.
        /// </summary>
        internal CCUniverseHandle UniverseCreate(CCProjectHandle projectHandle, string universeName)
        {
            var newUniverseHandle = CCUniverseHandle.Null;
            using (var ccName = (CCString)universeName)
            {
                ComponentExtension.CheckResult(CCUniverseCreate(projectHandle, ccName, out newUniverseHandle), "UniverseCreate");
            }
            return newUniverseHandle;
        }
        
        /// <summary>
        /// Adds a universe created by UniverseCreate to the project.
        /// </summary>
        internal void ProjectAddUniverse(CCProjectHandle projectHandle, CCUniverseHandle universeHandle)
        {
            ComponentExtension.CheckResult(CCProjectAddUniverse(projectHandle, universeHandle), "ProjectAddUniverse");
        }
        
        /// <summary>
        /// The extern's CCResult is not passed to CheckResult. A Null name handle yields an empty
        /// string; otherwise CCStringHandle.ToString reads the text through its two-step length and
        /// data calls.
        /// </summary>
        internal string GetUniverseName(CCUniverseHandle universeHandle)
        {
            CCStringHandle nameHandle;
            CCUniverseGetName(universeHandle, out nameHandle);
            if (nameHandle == CCStringHandle.Null)
            {
                return string.Empty;
            }
            return nameHandle.ToString();

        }
        
        /// <summary>
        /// Writes the project to tempPath. The path exists as a native string only inside the using
        /// block.
        /// </summary>
        internal void ProjectToFile(CCProjectHandle projectHandle, string tempPath)
        {
            using (var ccName = (CCString)tempPath)
            {
                ComponentExtension.CheckResult(CCProjectToFile(projectHandle, ccName), "ProjectToFile");
            }
        }
        
        /// <summary>
        /// Loads a project from filePath. The handle starts as Null and is replaced by the extern's
        /// out value before being returned.
        /// </summary>
        internal CCProjectHandle ProjectCreateFromFile(string filePath)
        {
            var newProjectHandle = CCProjectHandle.Null;
            using (var fileName = (CCString)filePath)
            {
                ComponentExtension.CheckResult(CCProjectCreateFromFile(fileName, out newProjectHandle),
                    "ProjectCreateFromFile");
            }
            return newProjectHandle;
        }
        
        /// <summary>
        /// Fills an array sized from the caller's count, normally taken from
        /// ProjectGetUniverseCount just before. The capacity passed is UInt32.MaxValue, so the
        /// array must already hold every universe the project has. The count the extern writes back
        /// lands in the parameter and is not returned, so the array length is always the caller's
        /// count.
        /// </summary>
        internal CCUniverseHandle[] ProjectGetUniverses(CCProjectHandle projectHandle, UInt32 universeCount)
        {
            var universes = new CCUniverseHandle[universeCount];
            ComponentExtension.CheckResult(CCProjectGetUniverses(projectHandle, UInt32.MaxValue, universes, out universeCount), "ProjectGetUniverses");
            return universes;
        }
        
        /// <summary>
        /// Same count-then-fill contract as ProjectGetUniverses, with ProjectGetFixtureCount
        /// supplying the size.
        /// </summary>
        internal CCFixtureHandle[] ProjectGetFixtures(CCProjectHandle projectHandle, UInt32 fixtureCount)
        {
            var fixtures = new CCFixtureHandle[fixtureCount];
            ComponentExtension.CheckResult(CCProjectGetFixtures(projectHandle, UInt32.MaxValue, fixtures, out fixtureCount), "ProjectGetFixtures");
            return fixtures;
        }
        
        /// <summary>
        /// Same contract again, sized by ProjectGetFormCount. FormGetType can then tell what kind
        /// each returned form is.
        /// </summary>
        internal CCFormHandle[] ProjectGetForms(CCProjectHandle projectHandle, UInt32 fromsCount)
        {
            var formHandles = new CCFormHandle[fromsCount];
            ComponentExtension.CheckResult(CCProjectGetForms(projectHandle, UInt32.MaxValue, formHandles, out fromsCount), "ProjectGetForms");
            return formHandles;
        }
        
        /// <summary>
        /// formType starts as Unsupported and is replaced by the value the extern writes.
        /// </summary>
        internal CCFormType FormGetType(CCFormHandle formHandle)
        {
            var formType = CCFormType.Unsupported;
            ComponentExtension.CheckResult(CCFormGetType(formHandle,out formType), "FormGetType");
            return formType;
        }
        
        /// <summary>
        /// Returns the material's colour as a four-byte r, g, b, a value.
        /// </summary>
        internal CCColour MaterialGetColour(CCMaterialHandle handle)
        {
            var material = new Component.CCColour();
            ComponentExtension.CheckResult(CCMaterialGetColour(handle, out material), "MaterialGetColour");
            return material;
        }
        
        /// <summary>
        /// Same conversion as the other identifier getters: a native CCUuid turned into a Guid by
        /// CCUuidToGuid.
        /// </summary>
        internal Guid FixtureGetIdentifier(CCFixtureHandle handle)
        {
            var fixtureId = new Component.CCUuid();
            ComponentExtension.CheckResult(CCFixtureGetIdentifier(handle, out fixtureId), "FixtureGetIdentifier");
            return CCUuidToGuid(fixtureId);
        }
        
        /// <summary>
        /// Adds a fixture created by CreateFixtureByTypeIdentifier to the project.
        /// </summary>
        internal void ProjectAddFixture(CCProjectHandle projectHandle, CCFixtureHandle handle)
        {
            ComponentExtension.CheckResult(CCProjectAddFixture(projectHandle,handle), "ProjectAddFixture");
        }
        
        /// <summary>
        /// Removes the fixture from the project and deletes it in one native call. The handle must
        /// not be used after this.
        /// </summary>
        internal void ProjectRemoveAndDeleteFixture(CCProjectHandle projectHandle, CCFixtureHandle handle)
        {
            ComponentExtension.CheckResult(CCProjectRemoveAndDeleteFixture(projectHandle, handle), "ProjectRemoveAndDeleteFixture");
        }
        
        /// <summary>
        /// Returns the 32-bit number that FixtureSetConsoleIdentifier stores on the fixture.
        /// </summary>
        internal uint FixtureGetConsoleIdentifier(CCFixtureHandle handle)
        {
            var fixtureId = 0u;
            ComponentExtension.CheckResult(CCFixtureGetConsoleIdentifier(handle, out fixtureId), "FixtureGetConsoleIdentifier");
            return fixtureId;
        }
        
        /// <summary>
        /// Returns the type identifier the fixture was created from. For a fixture from
        /// CreateFixtureByTypeIdentifier, this is the Guid that was passed in.
        /// </summary>
        internal Guid FixtureGetTypeIdentifier(CCFixtureHandle handle)
        {
            var typeId = new Component.CCUuid();
            ComponentExtension.CheckResult(CCFixtureGetTypeIdentifier(handle, out typeId), "FixtureGetTypeIdentifier");
            return CCUuidToGuid(typeId);
        }
        
        /// <summary>
        /// controllerIndex selects one of the fixture's controllers. The mode identifier comes back
        /// as a CCUuid and is converted to a Guid.
        /// </summary>
        internal Guid FixtureGetControllerMode(CCFixtureHandle handle, byte controllerIndex)
        {
             var controllerMode = new Component.CCUuid();
            ComponentExtension.CheckResult(CCFixtureGetControllerMode(handle, controllerIndex, out controllerMode), "FixtureGetControllerMode");
            return CCUuidToGuid(controllerMode);
        }
        
        /// <summary>
        /// All three flags go through as one-byte bools, in pan, tilt, pitch order.
        /// </summary>
        internal void FixtureSetMotionOptions(CCFixtureHandle handle, bool invertPan, bool invertTilt, bool invertPitch)
        {
          ComponentExtension.CheckResult(CCFixtureSetMotionOptions(handle,invertPan,invertTilt,invertPitch), "FixtureSetMotionOptions");  
        }
        
        /// <summary>
        /// Tuple order is pan, tilt, pitch, the same order FixtureSetMotionOptions takes.
        /// </summary>
        internal Tuple<bool,bool,bool> FixtureGetMotionOptions(CCFixtureHandle handle)
        {
            var invertPan = false;
            var invertTilt=false;
            var invertPitch = false;
            ComponentExtension.CheckResult(CCFixtureGetMotionOptions(handle, out invertPan,  out invertTilt, out invertPitch), "FixtureGetMotionOptions");
            return new Tuple<bool, bool, bool>(invertPan,invertTilt,invertPitch);
        }
        
        /// <summary>
        /// Returns the universe handle as Item1 and the start channel as Item2. The initial
        /// startChannel value is replaced by the extern's out parameter.
        /// </summary>
        internal Tuple<CCUniverseHandle, ushort> FixtureGetControllerPatch(CCFixtureHandle handle, byte controllerIndex)
        {
            var universeHandle = CCUniverseHandle.Null;
            ushort startChannel = 12;
            ComponentExtension.CheckResult(CCFixtureGetControllerPatch(handle, controllerIndex, out universeHandle, out startChannel), "FixtureGetControllerPatch");
            return new Tuple<CCUniverseHandle, ushort>(universeHandle, startChannel);
        }
        
        /// <summary>
        /// space selects the frame, as in FixtureSetTransformation. The returned matrix is stored
        /// row by row.
        /// </summary>
        internal CCTransformation FixtureGetTransformation(CCFixtureHandle handle, CCFixtureTransformationSpace space)
        {
            var transform = new CCTransformation();
            ComponentExtension.CheckResult(CCFixtureGetTransformation(handle, space, out transform), "FixtureGetTransformation");
            return transform;
        }
        
        /// <summary>
        /// The form getter takes no space argument.
        /// </summary>
        internal CCTransformation FormGetTransformation(CCFormHandle handle)
        {
            var transform = new CCTransformation();
            ComponentExtension.CheckResult(CCFormGetTransformation(handle, out transform), "FormGetTransformation");
            return transform;
        }
        
        /// <summary>
        /// The matrix goes by ref together with the chosen space.
        /// </summary>
        internal void FixtureSetTransformation(CCFixtureHandle CCHandle, CCFixtureTransformationSpace space, CCTransformation transform)
        {
            ComponentExtension.CheckResult(CCFixtureSetTransformation(CCHandle, space,ref transform), "FixtureSetTransformation");
        }
        
        /// <summary>
        /// fixtureClass starts as Lighting and is replaced by the extern's value.
        /// </summary>
        internal CCFixtureClass FixtureGetClass(CCFixtureHandle CCHandle)
        {
            var fixtureClass = CCFixtureClass.Lighting;
            ComponentExtension.CheckResult(CCFixtureGetClass(CCHandle, out fixtureClass), "FixtureGetClass");
            return fixtureClass;
        }
        
        /// <summary>
        /// FixtureGetConsoleIdentifier reads the value back.
        /// </summary>
        internal void FixtureSetConsoleIdentifier(CCFixtureHandle CCHandle, UInt32 consoleIdentifier)
        {
            ComponentExtension.CheckResult(CCFixtureSetConsoleIdentifier(CCHandle, consoleIdentifier), "FixtureSetConsoleIdentifier");
        }
        
        /// <summary>
        /// Patches one controller of the fixture to a universe, starting at the given channel. It
        /// is the reverse of FixtureGetControllerPatch.
        /// </summary>
        internal void FixtureSetControllerPatch(CCFixtureHandle CCHandle, Byte controllerIndex, CCUniverseHandle universeHandle, UInt16 channel)
        {
            ComponentExtension.CheckResult(CCFixtureSetControllerPatch(CCHandle, controllerIndex, universeHandle, channel), "FixtureSetControllerPatch");
        }
        
        /// <summary>
        /// Unlike the Guid-taking methods, mode is already text and goes straight to
        /// CCUuidFromString. The parsed identifier is then passed by ref.
        /// </summary>
        internal void FixtureSetControllerMode(CCFixtureHandle CCHandle, byte controllerIndex, string mode)
        {
            var modeId = new CCUuid();
            using (var str = (CCString) mode)
            {
                ComponentExtension.CheckResult(CCUuidFromString(str, out modeId), "FixtureSetControllerMode");
            }
            ComponentExtension.CheckResult(CCFixtureSetControllerMode(CCHandle, controllerIndex, ref modeId), "FixtureSetControllerMode");
        }

        /// <summary>
        /// The flag goes through as a one-byte bool.
        /// </summary>
        internal void FixtureSetSelected(CCFixtureHandle CCHandle, bool Selected)
        {
            ComponentExtension.CheckResult(CCFixtureSetSelected(CCHandle, Selected), "FixtureSetSelected");
        }
        
        /// <summary>
        /// selected starts false and is replaced by the extern's one-byte out value.
        /// </summary>
        internal bool FixtureGetSelected(CCFixtureHandle CCHandle)
        {
            var selected = false;
            ComponentExtension.CheckResult(CCFixtureGetSelected(CCHandle, out selected), "FixtureGetSelected");
            return selected;
        }
        
        /// <summary>
        /// angle is passed unchanged. FixtureGetZoomMinAndMax reports the range the fixture's
        /// optics allow.
        /// </summary>
        internal void FixtureSetZoom(CCFixtureHandle CCHandle, float angle)
        {
            ComponentExtension.CheckResult(CCFixtureSetZoom(CCHandle, angle), "FixtureSetZoom");
        }
        
        /// <summary>
        /// angle starts at 0 and is replaced by the extern's out value.
        /// </summary>
        internal float FixtureGetZoom(CCFixtureHandle CCHandle)
        {
            var angle = 0f;
            ComponentExtension.CheckResult(CCFixtureGetZoom(CCHandle, out angle), "FixtureGetZoom");
            return angle;
        }
        
        /// <summary>
        /// The extern reports a byte, which is widened to Int32 on return, so the result is between
        /// 0 and 255.
        /// </summary>
        internal Int32 FixtureGetLightSourceCount(CCFixtureHandle CCHandle)
        {
            var count = (byte)0;
            ComponentExtension.CheckResult(CCFixtureGetLightSourceCount(CCHandle, out count), "FixtureGetLightSourceCount");
            return count;
        }
        
        /// <summary>
        /// lightSourceIndex is cast to byte. In an unchecked context an index of 256 becomes 0, so
        /// indices must stay within 0 to 255.
        /// </summary>
        internal Int32 FixtureGetLightSourceOpticsCount(CCFixtureHandle CCHandle, int lightSourceIndex)
        {
            var count = (byte)0;
            ComponentExtension.CheckResult(CCFixtureGetLightSourceOpticsCount(CCHandle, (byte)lightSourceIndex, out count), "FixtureGetLightSourceOpticsCount");
            return count;
        }
        
        /// <summary>
        /// Both indices are narrowed to byte as in FixtureGetLightSourceOpticsCount. Returns the
        /// minimum field angle as Item1 and the maximum as Item2.
        /// </summary>
        internal Tuple<float,float> FixtureGetZoomMinAndMax(CCFixtureHandle CCHandle, Int32 lightSourceIndex, Int32 opticsIndex)
        {
            var fieldMin = 0f;
            var fieldMax = 0f;
            ComponentExtension.CheckResult(CCFixtureGetLightSourceOpticsFieldAngles(CCHandle,(byte)lightSourceIndex, (byte)opticsIndex, out fieldMin, out fieldMax), "FixtureGetZoomMinAndMax");
            return new Tuple<float, float>(fieldMin,fieldMax);
        }
        
        /// <summary>
        /// The value is passed unchanged. FixtureGetSharpness reads it back.
        /// </summary>
        internal void FixtureSetSharpness(CCFixtureHandle CCHandle, float sharpness)
        {
            ComponentExtension.CheckResult(CCFixtureSetSharpness(CCHandle, sharpness), "FixtureSetSharpness");
        }
        
        internal float FixtureGetSharpness(CCFixtureHandle CCHandle)
        {
            var sharpness = 0f;
            ComponentExtension.CheckResult(CCFixtureGetSharpness(CCHandle, out sharpness), "FixtureGetSharpness");
            return sharpness;
        }
        
        /// <summary>
        /// The flag goes through as a one-byte bool.
        /// </summary>
        internal void FixtureSetThrowsLight(CCFixtureHandle CCHandle, bool throwsLight)
        {
            ComponentExtension.CheckResult(CCFixtureSetThrowsLight(CCHandle, throwsLight), "FixtureSetThrowsLight");
        }
        
        internal bool FixtureGetThrowsLight(CCFixtureHandle CCHandle)
        {
            var throwsLight = false;
            ComponentExtension.CheckResult(CCFixtureGetThrowsLight(CCHandle, out throwsLight), "FixtureGetThrowsLight");
            return throwsLight;
        }
        
        /// <summary>
        /// Gives the size to pass to FixtureGetFilters.
        /// </summary>
        internal uint FixtureGetFilterCount(CCFixtureHandle CCHandle)
        {
            var count = 0u;
            ComponentExtension.CheckResult(CCFixtureGetFilterCount(CCHandle, out count), "FixtureGetFilterCount");
            return count;
        }
        
        /// <summary>
        /// Same count-then-fill contract as ProjectGetUniverses: the array is sized from
        /// filterscount, the capacity passed is UInt32.MaxValue, and the count written back is not
        /// returned.
        /// </summary>
        internal CCFilterHandle[] FixtureGetFilters(CCFixtureHandle fixtureHandle, uint filterscount)
        {
            var filterHandles = new CCFilterHandle[filterscount];
            ComponentExtension.CheckResult(CCFixtureGetFilters(fixtureHandle, UInt32.MaxValue, filterHandles, out filterscount), "FixtureGetFilters");
            return filterHandles;
        }
        
        /// <summary>
        /// Creates a filter against the project. FixtureAddFilter attaches it to a fixture, and
        /// DeleteFilter or FixtureRemoveAndDeleteFilter releases it.
        /// </summary>
        internal CCFilterHandle CreateFilter(CCProjectHandle projectHandle)
        {
            CCFilterHandle newFormHandle = CCFilterHandle.Null;
            ComponentExtension.CheckResult(CCFilterCreate(projectHandle,out newFormHandle), "CreateFilter");
            return newFormHandle;
        }
        
        /// <summary>
        /// Deletes a filter directly. For a filter already attached to a fixture,
        /// FixtureRemoveAndDeleteFilter does the detach and delete in one call.
        /// </summary>
        internal void DeleteFilter(CCFilterHandle CCHandle)
        {
            ComponentExtension.CheckResult(CCFilterDelete(CCHandle), "DeleteFilter");
        }
        
        /// <summary>
        /// Attaches a filter from CreateFilter to the fixture. FixtureGetFilters then includes it.
        /// </summary>
        internal void FixtureAddFilter(CCFixtureHandle fixture, CCFilterHandle filter)
        {
            ComponentExtension.CheckResult(CCFixtureAddFilter(fixture,filter), "FixtureAddFilter");
        }
        
        internal void FixtureRemoveAndDeleteFilter(CCFixtureHandle fixture, CCFilterHandle filter)
        {
           ComponentExtension.CheckResult(CCFixtureRemoveAndDeleteFilter(fixture,filter), "FixtureRemoveAndDeleteFilter");
        }
        
        /// <summary>
        /// Passes the colour by ref, like the other colour setters.
        /// </summary>
        internal void FilterSetColour(CCFilterHandle CCHandle, CCColour colour)
        {
            ComponentExtension.CheckResult(CCFilterSetColour(CCHandle, ref colour), "FilterSetColour");
        }
        
        /// <summary>
        /// Returns the filter's colour as four bytes.
        /// </summary>
        internal CCColour FilterGetColour(CCFilterHandle CCHandle)
        {
            var colour = new CCColour();
            ComponentExtension.CheckResult(CCFilterGetColour(CCHandle, out colour), "FilterGetColour");
            return colour;
        }
        
        /// <summary>
        /// Horizontal then vertical, the same order that FilterGetFrost returns.
        /// </summary>
        internal void FilterSetFrost(CCFilterHandle CCHandle, float horizontalFrost, float verticalFrost)
        {
            ComponentExtension.CheckResult(CCFilterSetFrost(CCHandle,horizontalFrost,verticalFrost), "FilterSetFrost");
        }
        
        /// <summary>
        /// new float() is 0. Both values are replaced by the extern and returned as horizontal in
        /// Item1 and vertical in Item2.
        /// </summary>
        internal Tuple<float,float> FilterGetFrost(CCFilterHandle CCHandle)
        {
            var horizontalFrost = new float();
            var verticalFrost = new float();
            ComponentExtension.CheckResult(CCFilterGetFrost(CCHandle,out horizontalFrost,out verticalFrost), "FilterGetFrost");
            return new Tuple<float, float>(horizontalFrost, verticalFrost);
        }
        
        /// <summary>
        /// Closes a view opened by ViewOpen. The handle must not be used afterwards.
        /// </summary>
        internal void ViewClose(CCViewHandle CCHandle)
        {
          ComponentExtension.CheckResult(CCViewClose(CCHandle), "ViewClose");  
        }
        
        /// <summary>
        /// Removes the form from the project and deletes it in one native call.
        /// </summary>
        internal void ProjectRemoveAndDeleteForm(CCProjectHandle projectHandle, CCFormHandle CCHandle)
        {
            ComponentExtension.CheckResult(CCProjectRemoveAndDeleteForm(projectHandle, CCHandle), "ProjectRemoveAndDeleteForm");
        }
        
        /// <summary>
        /// Returns the material currently assigned by FormSetMaterial.
        /// </summary>
        internal CCMaterialHandle FormGetMaterial(CCFormHandle handle)
        {
            var material = CCMaterialHandle.Null;
            ComponentExtension.CheckResult(CCFormGetMaterial(handle, out material), "FormGetMaterial");
            return material;
        }
        
        /// <summary>
        /// Use this to size the array for ProjectGetUniverses.
        /// </summary>
        internal UInt32 ProjectGetUniverseCount(CCProjectHandle projectHandle)
        {
            var count = 0u;
            ComponentExtension.CheckResult(CCProjectGetUniverseCount(projectHandle,out count), "ProjectGetUniverseCount");
            return count;
        }
        
        /// <summary>
        /// Use this to size the array for ProjectGetFixtures.
        /// </summary>
        internal UInt32 ProjectGetFixtureCount(CCProjectHandle projectHandle)
        {
            var count = 0u;
            ComponentExtension.CheckResult(CCProjectGetFixtureCount(projectHandle, out count), "ProjectGetFixtureCount");
            return count;
        }
        
        /// <summary>
        /// Use this to size the array for ProjectGetForms.
        /// </summary>
        internal UInt32 ProjectGetFormCount(CCProjectHandle projectHandle)
        {
            var count = 0u;
            ComponentExtension.CheckResult(CCProjectGetFormCount(projectHandle, out count), "ProjectGetFormCount");
            return count;
        }
        
        /// <summary>
        /// Builds a 4x4 matrix from a position and angles in native code.
        /// PositionFromTransformation and AnglesFromTransformation extract them again.
        /// </summary>
        internal CCTransformation TransformationFromPositionAndAngles(CCCoordinate position, CCAngles angle)
        {
            var newTransform = new CCTransformation();
            ComponentExtension.CheckResult(CCTransformationFromPositionAndAngles(ref position, ref angle, out newTransform),"TransformationFromPositionAndAngles");
            return newTransform;
        }
        
        /// <summary>
        /// Reads the position part of a matrix. The matrix goes by ref as a pointer to its 64
        /// bytes.
        /// </summary>
        internal CCCoordinate PositionFromTransformation(CCTransformation transformation)
        {
            var coordinate = new Component.CCCoordinate();
            ComponentExtension.CheckResult(CCPositionFromTransformation(ref transformation, out coordinate),"PositionFromTransformation");
            return coordinate;
        }

        /// <summary>
        /// Reads the angles of a matrix, the counterpart of TransformationFromPositionAndAngles.
        /// </summary>
        internal CCAngles AnglesFromTransformation(CCTransformation transformation)
        {
            var angle = new Component.CCAngles();
            ComponentExtension.CheckResult(CCAnglesFromTransformation(ref transformation, out angle),"AnglesFromTransformation");
            return angle;
        }
        
        /// <summary>
        /// Multiplies left by right in native code. Matrix multiplication is not commutative, so
        /// swapping the arguments generally changes the result.
        /// </summary>
        internal CCTransformation MultiplyTransformations(CCTransformation left, CCTransformation right)
        {
            var result = new CCTransformation();
            ComponentExtension.CheckResult(CCMultiplyTransformations(ref left, ref right, out result), "MultiplyTransformations");
            return result;
        }
        
        /// <summary>
        /// Use this to size the array for ProjectGetSmokeBoxes.
        /// </summary>
        internal UInt32 ProjectGetSmokeBoxCount(CCProjectHandle project)
        {
            var count = 0u;
            ComponentExtension.CheckResult(CCProjectGetSmokeBoxCount(project, out count), "ProjectGetSmokeBoxCount");
            return count;
        }
        
        /// <summary>
        /// Same count-then-fill contract as ProjectGetUniverses, with ProjectGetSmokeBoxCount
        /// supplying the size.
        /// </summary>
        internal CCSmokeBoxHandle[] ProjectGetSmokeBoxes(CCProjectHandle project, UInt32 boxesCount)
        {
            var boxes = new CCSmokeBoxHandle[boxesCount];
            ComponentExtension.CheckResult(CCProjectGetSmokeBoxes(project, UInt32.MaxValue, boxes, out boxesCount), "ProjectGetSmokeBoxes");
            return boxes;
        }
        
        /// <summary>
        /// Adds a smoke box from SmokeBoxCreate to the project.
        /// </summary>
        internal void ProjectAddSmokeBox(CCProjectHandle project, CCSmokeBoxHandle smokeBox)
        {
            ComponentExtension.CheckResult(CCProjectAddSmokeBox(project, smokeBox), "ProjectAddSmokeBox");
        }
        
        /// <summary>
        /// Removes the smoke box and deletes it in one native call.
        /// </summary>
        internal void ProjectRemoveAndDeleteSmokeBox(CCProjectHandle project, CCSmokeBoxHandle smokeBox)
        {
            ComponentExtension.CheckResult(CCProjectRemoveAndDeleteSmokeBox(project, smokeBox), "ProjectRemoveAndDeleteSmokeBox");
        }
        
        /// <summary>
        /// Starts from default(CCSmokeBoxHandle), which has a zero pointer and so equals
        /// CCSmokeBoxHandle.Null.
        /// </summary>
        internal CCSmokeBoxHandle SmokeBoxCreate(CCProjectHandle project)
        {
            var newSmokeBoxHandle = new CCSmokeBoxHandle();
            ComponentExtension.CheckResult(CCSmokeBoxCreate(project, out newSmokeBoxHandle), "SmokeBoxCreate");
            return newSmokeBoxHandle;
        }
        
        /// <summary>
        /// The flag goes through as a one-byte bool.
        /// </summary>
        internal void SmokeBoxSetAutoSize(CCSmokeBoxHandle smokeBox, bool autoSize)
        {
            ComponentExtension.CheckResult(CCSmokeBoxSetAutoSize(smokeBox, autoSize),"SmokeBoxSetAutoSize");
        }
        
        /// <summary>
        /// autoSize starts false and is replaced by the extern's one-byte out value.
        /// </summary>
        internal bool SmokeBoxGetAutoSize(CCSmokeBoxHandle smokeBox)
        {
            var autoSize = false;
            ComponentExtension.CheckResult(CCSmokeBoxGetAutoSize(smokeBox, out autoSize), "SmokeBoxGetAutoSize");
            return autoSize;
        }
        
        /// <summary>
        /// Takes the project rather than a smoke box. SmokeBoxGetGlobalParameters reads the speed
        /// back from the same project.
        /// </summary>
        internal void SmokeBoxSetGlobalParameters(CCProjectHandle project, float speed)
        {
            ComponentExtension.CheckResult(CCSmokeBoxSetGlobalParameters(project,speed), "SmokeBoxSetGlobalParameters");
        }
        
        /// <summary>
        /// The starting value of speed is replaced by the extern's out parameter.
        /// </summary>
        internal float SmokeBoxGetGlobalParameters(CCProjectHandle project)
        {
            var speed = 0.7f;
            ComponentExtension.CheckResult(CCSmokeBoxGetGlobalParameters(project,out speed), "SmokeBoxGetGlobalParameters");
            return speed;
        }
        
        /// <summary>
        /// Density then variation, the order SmokeBoxGetParameters returns.
        /// </summary>
        internal void SmokeBoxSetParameters(CCSmokeBoxHandle smokeBox, float density, float variation)
        {
            ComponentExtension.CheckResult(CCSmokeBoxSetParameters(smokeBox, density, variation), "SmokeBoxSetParameters");
        }
        
        /// <summary>
        /// Returns density as Item1 and variation as Item2. The starting values are replaced by the
        /// extern.
        /// </summary>
        internal Tuple<float, float> SmokeBoxGetParameters(CCSmokeBoxHandle smokeBox)
        {
            var density = 0.5f;
            var variation = 0.5f;
            ComponentExtension.CheckResult(CCSmokeBoxGetParameters(smokeBox,out density, out variation), "SmokeBoxGetParameters");
            return new Tuple<float, float>(density, variation);
        }

        /// <summary>
        /// Converts the Guid to a native identifier through its text form, then stores the data
        /// under it. propertySize, not the array length, tells the library how many bytes to read,
        /// so it must not exceed propertyData.Length.
        /// </summary>
        internal void FixtureSetCustomPropertyData(CCFixtureHandle fixture, Guid propertyId, uint propertySize, byte[] propertyData)
        {
            var cPropertyId = new Component.CCUuid();
            using (var str = (Component.CCString) propertyId.ToString())
            {
                ComponentExtension.CheckResult(CCUuidFromString(str, out cPropertyId),
                    "FixtureSetCustomPropertyData");
            }

            ComponentExtension.CheckResult(CCFixtureSetCustomPropertyData(fixture, ref cPropertyId, propertyData, propertySize),
                "FixtureSetCustomPropertyData");
        }

        /// <summary>
        /// The caller supplies the size, for example from CCFixtureGetCustomPropertyDataSize. A
        /// buffer of exactly that many bytes is allocated and filled through the extern's In/Out
        /// array parameter.
        /// </summary>
        internal byte[] FixtureGetCustomPropertyData(CCFixtureHandle fixture, Guid propertyId, uint propertySize)
        {
            var cPropertyId = new Component.CCUuid();
            using (var str = (Component.CCString) propertyId.ToString())
            {
                ComponentExtension.CheckResult(CCUuidFromString(str, out cPropertyId),
                    "FixtureGetCustomPropertyData");
            }

            // A propertySize of 16 gives a 16-byte buffer, and the same 16 is passed to the extern
            // as the buffer's capacity.
            byte[] propertyData = new byte[(int) propertySize];
            ComponentExtension.CheckResult(
                CCFixtureGetCustomPropertyData(fixture, ref cPropertyId, propertyData, propertySize),
                "FixtureGetCustomPropertyData");

            return propertyData;
        }
        
        /// <summary>
        /// Same two steps as FixtureSetCustomPropertyData, but for a form: parse the Guid's text,
        /// then store propertySize bytes.
        /// </summary>
        internal void FormSetCustomPropertyData(CCFormHandle form, Guid propertyId, uint propertySize, byte[] propertyData)
        {
            var cPropertyId = new Component.CCUuid();
            using (var str = (Component.CCString) propertyId.ToString())
            {
                ComponentExtension.CheckResult(CCUuidFromString(str, out cPropertyId),
                    "FormSetCustomPropertyData");
            }

            ComponentExtension.CheckResult(CCFormSetCustomPropertyData(form, ref cPropertyId, propertyData, propertySize),
                "FormSetCustomPropertyData");
        }

        /// <summary>
        /// Same as FixtureGetCustomPropertyData for a form. The size would come from
        /// CCFormGetCustomPropertyDataSize.
        /// </summary>
        internal byte[] FormGetCustomPropertyData(CCFormHandle form, Guid propertyId, uint propertySize)
        {
            var cPropertyId = new Component.CCUuid();
            using (var str = (Component.CCString) propertyId.ToString())
            {
                ComponentExtension.CheckResult(CCUuidFromString(str, out cPropertyId),
                    "FormGetCustomPropertyData");
            }

            byte[] propertyData = new byte[(int) propertySize];
            ComponentExtension.CheckResult(
                CCFormGetCustomPropertyData(form, ref cPropertyId, propertyData, propertySize),
                "FormGetCustomPropertyData");

            return propertyData;
        }

        
        /// <summary>
        /// Encodes the text as UTF-8 and asks the library to build a native string from the bytes.
        /// Any failing CCResult gives CCStringHandle.Null instead of an exception, and a null
        /// string throws ArgumentNullException from GetBytes.
        /// </summary>
        public static CCStringHandle CCStringCreate(string str)
        {
            var cStr = CCStringHandle.Null;
            if (CCStringCreateWithUTF8Data(Encoding.UTF8.GetBytes(str), out cStr) ==
                Component.CCResult.Success)
                return cStr;
            return CCStringHandle.Null;
        }

        /// <summary>
        /// Reads the Guid's 16-byte array in little-endian order: four bytes to data1, two to
        /// data2, two to data3, then one byte per remaining field. Guid.ToByteArray stores its
        /// first three groups little-endian, so a Guid whose text starts 00000001-0002-0003 gives
        /// data1 = 1, data2 = 2 and data3 = 3.
        /// </summary>
        public static CCUuid CCUuidFromGuid(Guid guid)
        {
            var result = new CCUuid();
            using (var reader = new BinaryReader(new MemoryStream(guid.ToByteArray())))
            {
                result.data1 = reader.ReadUInt32();
                result.data2 = reader.ReadUInt16();
                result.data3 = reader.ReadUInt16();
                result.data4_0 = reader.ReadByte();
                result.data4_1 = reader.ReadByte();
                result.data4_2 = reader.ReadByte();
                result.data4_3 = reader.ReadByte();
                result.data4_4 = reader.ReadByte();
                result.data4_5 = reader.ReadByte();
                result.data4_6 = reader.ReadByte();
                result.data4_7 = reader.ReadByte();
            }

            return result;
        }

        /// <summary>
        /// Writes the fields back in the same order and widths with BinaryWriter, which is also
        /// little-endian, so CCUuidToGuid(CCUuidFromGuid(g)) returns g.
        /// </summary>
        public static Guid CCUuidToGuid(CCUuid uuid)
        {
            // The stream is read after the BinaryWriter disposes it. MemoryStream.ToArray still
            // works on a closed stream, so the 16 bytes remain available.
            MemoryStream writer = new MemoryStream();
            using (var bw = new BinaryWriter(writer))
            {
                bw.Write(uuid.data1);
                bw.Write(uuid.data2);
                bw.Write(uuid.data3);
                bw.Write(uuid.data4_0);
                bw.Write(uuid.data4_1);
                bw.Write(uuid.data4_2);
                bw.Write(uuid.data4_3);
                bw.Write(uuid.data4_4);
                bw.Write(uuid.data4_5);
                bw.Write(uuid.data4_6);
                bw.Write(uuid.data4_7);
            }

            return new Guid(writer.ToArray());
        }
        
        /// <summary>Initialize object's lifetime lease.</summary>
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting lease no expiry, so a proxy to this object stays
            // usable for as long as its AppDomain lives.
            return null;
        }

        /// <summary>
        /// Maps a CCResult to an exception. Success returns without throwing, the two argument
        /// codes throw ArgumentException, and every other value throws CaptureComponentException
        /// with a message and the current stack trace.
        /// </summary>
        public static void ThrowExceptionForCCResult(Component.CCResult result)
        {
            string errorMessage;

            switch (result)
            {
                case CCResult.Success:
                    return;

                // Thrown without a message, unlike ArgumentTypeError.
                case CCResult.ArgumentError:
                    throw new System.ArgumentException();

                case CCResult.ArgumentTypeError:
                    throw new System.ArgumentException("One of the argument types is not correct.");

                case CCResult.APIVersionError:
                    errorMessage = "You are using the wrong API version for this capture component.";
                    break;

                case CCResult.FileTypeOrVersionError:
                    errorMessage = "The file type or version is not compatible.";
                    break;

                case CCResult.NotInLibraryError:
                    errorMessage = "The specified item is not in the library.";
                    break;

                case CCResult.GraphicsError:
                    errorMessage =
                        "A graphic error was reported by the capture rendering engine. You may need to update your graphics drivers.";
                    break;

                // CCResult.Error and any number outside the enum land here.
                default:
                    errorMessage = "An unknown error occurred in the capture component.";
                    break;
            }

            // Environment.StackTrace captures the stack at this point, including this method's own
            // frame, and is stored with the result code.
            throw new CaptureComponentException(result, Environment.StackTrace, errorMessage);
        }


        /// <summary>
        /// Each extern below uses the Cdecl convention and returns a CCResult, and handle structs
        /// pass by value as one pointer. Bools marked I1 are one byte on the native side; without
        /// that attribute the marshaler would send a four-byte value.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCLibraryInitialize(uint apiVersion,
                                                          CCStringHandle libraryPath,
                                                          [MarshalAs(UnmanagedType.I1)] bool withNetworking);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCLibraryCleanup();

        /// <summary>
        /// Fills a six-byte CCVersion by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCLibraryGetVersion(out CCVersion version);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCLibrarySetDXGIDeviceGPUThreadPriority(int
                                                        priority);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCLibrarySetAutoConnectingNetworkProtocol(
            CCStringHandle
                protocolName);

        /// <summary>
        /// utf8Data is passed as a pointer to the array's first byte, with no separate length
        /// argument. CCStringCreate is the only caller in this class.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCStringCreateWithUTF8Data
            ([MarshalAs(UnmanagedType.LPArray)] byte[] utf8Data, out CCStringHandle ccString);

        /// <summary>
        /// Called from CCString.Dispose for each handle it created.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCStringDelete(CCStringHandle str);

        /// <summary>
        /// First step of reading a string. CCStringHandle.ToString sizes its buffer from this
        /// length and drops the last byte after CCStringGetUTF8Data fills it.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCStringGetUTF8Length(CCStringHandle str, out UInt32 length);

        /// <summary>
        /// byte is blittable, so the array is pinned rather than copied, and the bytes the library
        /// writes show up in the caller's array. The array must be at least as long as
        /// CCStringGetUTF8Length reported.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCStringGetUTF8Data(CCStringHandle str, [MarshalAs(UnmanagedType.LPArray)] byte[] utf8Data);

        /// <summary>
        /// Width and height are unsigned 16-bit, so each is limited to 0 to 65535.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCImageCreate(ushort width, ushort height, out CCImageHandle image);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCImageDelete(CCImageHandle image);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCImageGetSize(CCImageHandle image, out ushort width, out ushort height);

        /// <summary>
        /// pixelData goes as a pointer to its first byte. Its length is not passed, so it must
        /// match what the image size and format need.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCImageSetPixelData(CCImageHandle image, CCImagePixelFormat format,
                                                          [MarshalAs(UnmanagedType.LPArray)] byte[] pixelData);

        /// <summary>
        /// Pinned like CCStringGetUTF8Data's buffer, so the pixels the library writes land in the
        /// caller's array.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCImageGetPixelData(CCImageHandle image, CCImagePixelFormat format,
                                                          [MarshalAs(UnmanagedType.LPArray)] byte[] pixelData);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectCreate(out CCProjectHandle project);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectCreateFromFile(CCStringHandle filePath, out CCProjectHandle project);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectDelete(CCProjectHandle project);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetFileSerializationVersion(CCProjectHandle project,
                                                                           out CCVersion serializationVersion
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectToFile(CCProjectHandle project, CCStringHandle filePath);

        /// <summary>
        /// Takes the project only. ProjectBeginModify and ProjectEndModify wrap this call and
        /// CCProjectEndModify.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCProjectBeginModify(CCProjectHandle
                                     project);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCProjectEndModify(CCProjectHandle project);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectSetRenderingSettings(CCProjectHandle project, CCRenderingQuality quality);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetUniverseCount(CCProjectHandle project, out uint universeCount);

        /// <summary>
        /// In/Out on the handle array makes the library's writes visible in the caller's array.
        /// maxUniverseCount is the capacity handed to the library, and universeCount reports how
        /// many handles it wrote.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetUniverses(CCProjectHandle project, uint maxUniverseCount,
                                                            [In] [Out] CCUniverseHandle[] universes,
                                                            out uint universeCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectAddUniverse(CCProjectHandle project, CCUniverseHandle universe);

        /// <summary>
        /// Counterpart of CCProjectAddUniverse, taking the same two handles.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectRemoveAndDeleteUniverse(CCProjectHandle project, CCUniverseHandle universe
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetSmokeBoxCount(CCProjectHandle project, out uint smokeBoxCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetSmokeBoxes(CCProjectHandle project, uint maxSmokeBoxCount,
                                                             [In] [Out] CCSmokeBoxHandle[] smokeBoxes,
                                                             out uint smokeBoxCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectAddSmokeBox(CCProjectHandle project, CCSmokeBoxHandle smokeBox);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectRemoveAndDeleteSmokeBox(CCProjectHandle project, CCSmokeBoxHandle smokeBox
        );

        /// <summary>
        /// Group listing follows the same count-then-fill pattern as the other project collections.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetGroupCount(CCProjectHandle project, out uint groupCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetGroups(CCProjectHandle project, uint maxGroupCount,
                                                         [In] [Out] CCGroupHandle[] groups, out uint groupCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetFixtureCount(CCProjectHandle project, out uint fixtureCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetFixtures(CCProjectHandle project, uint maxFixtureCount,
                                                           [In] [Out] CCFixtureHandle[] fixtures,
                                                           out uint fixtureCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectAddFixture(CCProjectHandle project, CCFixtureHandle fixture);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectRemoveAndDeleteFixture(CCProjectHandle project, CCFixtureHandle fixture
        );

        /// <summary>
        /// Material listing uses the same count-then-fill pair as universes.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetMaterialCount(CCProjectHandle project, out uint materialCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetMaterials(CCProjectHandle project, uint maxMaterialCount,
                                                            [In] [Out] CCMaterialHandle[] materials,
                                                            out uint materialCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectAddMaterial(CCProjectHandle project, CCMaterialHandle material);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectRemoveAndDeleteMaterial(CCProjectHandle project,
                                                                       CCMaterialHandle material
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetFormCount(CCProjectHandle project, out uint formCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetForms(CCProjectHandle project, uint maxFormCount,
                                                        [In] [Out] CCFormHandle[] forms, out uint formCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectAddForm(CCProjectHandle project, CCFormHandle form);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectRemoveAndDeleteForm(CCProjectHandle project, CCFormHandle form);

        /// <summary>
        /// Truss listing uses the same count-then-fill pair.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetTrussCount(CCProjectHandle project, out uint trussCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectGetTrusses(CCProjectHandle project, uint maxTrussCount,
                                                          [In] [Out] CCTrussHandle[] trusses, out uint trussCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectAddTruss(CCProjectHandle project, CCTrussHandle truss);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCProjectRemoveAndDeleteTruss(CCProjectHandle project, CCTrussHandle truss);

        /// <summary>
        /// parentWindow is the native host window. passOnMouseMessages is a one-byte bool, and the
        /// view handle comes back by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewOpen(CCProjectHandle project, IntPtr parentWindow,
                                                 [MarshalAs(UnmanagedType.I1)] bool passOnMouseMessages,
                                                 out CCViewHandle view
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewClose(CCViewHandle view);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewGetWindowHandle(
            CCViewHandle view, out IntPtr windowHandle
        );

        /// <summary>
        /// Position and size are unsigned 16-bit, so each is limited to 0 to 65535.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewMove(CCViewHandle view,
                                                 UInt16 x, UInt16 y, UInt16 width, UInt16 height
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetCameraResizingMode(CCViewHandle view,
                                                                  CCViewCameraResizingMode resizingMode
        );

        /// <summary>
        /// Both coordinates go by ref as pointers to three floats each.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetCameraPositionAndFocus(CCViewHandle view,
                                                                      ref CCCoordinate position, ref CCCoordinate focus
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewGetCameraPositionAndFocus(CCViewHandle view,
                                                                      out CCCoordinate position, out CCCoordinate focus
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewFocusCamera(
            CCViewHandle
                view);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewRotateCameraAroundFocus(CCViewHandle view, float dx, float dy);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCViewRotateFocusAroundCamera(CCViewHandle view, float dx,
                                          float dy);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewPanorateCamera(CCViewHandle view, float dx, float dy);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCViewZoomCameraToFocus(CCViewHandle view,
                                    float dz);

        /// <summary>
        /// live is a one-byte bool, matching the I1 on CCViewGetLive.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetLive(CCViewHandle view,
                                                    [MarshalAs(UnmanagedType.I1)] bool
                                                        live);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewGetLive(CCViewHandle view,
                                                    [MarshalAs(UnmanagedType.I1)] out bool
                                                        live);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetLiveParameters(CCViewHandle view,
                                                              float hueClamp, float bloomAmount,
                                                              bool automaticExposure,
                                                              float exposureAdjustment,
                                                              float fillLighting, float ambientLighting
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetShowDiagnostics(CCViewHandle view,
                                                               [MarshalAs(UnmanagedType.I1)] bool showDiagnostics
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCViewGetFrameRate(CCViewHandle view, out uint frameRate); // Get the frame rate (Frames Per Second)

        /// <summary>
        /// A one-byte bool like the other view flags.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetShowSelection(CCViewHandle view,
                                                             [MarshalAs(UnmanagedType.I1)] bool showSelection
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCViewSetSelectionColour(CCViewHandle view,
                                     ref CCColour
                                         colour);

        /// <summary>
        /// index picks the overlay slot as a byte. The position is unsigned 16-bit.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetOverlay(CCViewHandle view,
                                                       byte index, CCImageHandle
                                                                       overlayImage,
                                                       UInt16 positionX, UInt16 positionY
        );

        /// <summary>
        /// The mask is a single byte passed by value. CCViewGetShowFixtureOverlays returns it by
        /// out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCViewSetShowFixtureOverlays(CCViewHandle view,
                                         byte
                                             overlayVisibilityMask);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewGetShowFixtureOverlays(CCViewHandle view,
                                                                   out byte overlayVisibilityMask
        );

        /// <summary>
        /// Both colours go by ref. frameThickness is a byte, so 0 to 255.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSetSelectionRectangle(CCViewHandle view, UInt16 x, UInt16 y, UInt16 width,
                                                                  UInt16 height, ref CCColour frameColour,
                                                                  byte frameThickness, ref CCColour fillColour
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewClearSelectionRectangle(CCViewHandle view);

        /// <summary>
        /// filter takes the CCViewSelectionFilter_ constants ORed together, and type takes a
        /// CCSelectionType.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSelectSingleObjectAt(CCViewHandle view, UInt16 x, UInt16 y,
                                                                 byte filter, CCSelectionType type
        );

        /// <summary>
        /// The same filter and type arguments as CCViewSelectSingleObjectAt, applied to a rectangle
        /// instead of a point.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewSelectMultipleObjectsIn(CCViewHandle view, UInt16 x, UInt16 y, UInt16 width,
                                                                    UInt16 height, byte filter, CCSelectionType type
        );

        /// <summary>
        /// Returns two values through out: worldHit as a one-byte bool, and the coordinate as three
        /// floats.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewQueryWorldCoordinate(CCViewHandle view, UInt16 x, UInt16 y,
                                                                 [MarshalAs(UnmanagedType.I1)] out bool worldHit,
                                                                 out CCCoordinate worldCoordinate
        );

        /// <summary>
        /// Returns the snapshot as an image handle by out. CCImageGetSize and CCImageGetPixelData
        /// read it.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCViewCreateSnapshot(
            CCViewHandle view, out CCImageHandle image
        );

        /// <summary>
        /// The size is unsigned 16-bit. The headless handle comes back by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCHeadlessViewOpen(CCProjectHandle project,
                                                         UInt16 width, UInt16 height,
                                                         out CCHeadlessViewHandle
                                                             view
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCHeadlessViewClose(CCHeadlessViewHandle view);

        /// <summary>
        /// Takes the same unsigned 16-bit size as CCHeadlessViewOpen.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCHeadlessViewResize(CCHeadlessViewHandle view, UInt16 width, UInt16 height);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCHeadlessViewSetCameraPositionAndFocus(CCHeadlessViewHandle view,
                                                                              ref CCCoordinate position,
                                                                              ref CCCoordinate focus
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCHeadlessViewFocusCamera(
            CCHeadlessViewHandle
                view);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCHeadlessViewCreateSnapshot(CCHeadlessViewHandle view,
                                                                   out CCImageHandle image
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseCreate(CCProjectHandle project, CCStringHandle name, out CCUniverseHandle
                                                           universe
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseDelete(CCUniverseHandle universe);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseGetIdentifier(CCUniverseHandle universe, out CCUuid identifier);

        /// <summary>
        /// Custom property data has the same three calls for universes, smoke boxes, fixtures,
        /// materials, forms and trusses: set data with its size, query the size, then get into a
        /// buffer of that size.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseSetCustomPropertyData(CCUniverseHandle universe,
                                                                      ref CCUuid propertyIdentifier,
                                                                      [MarshalAs(UnmanagedType.LPArray)]
                                                                      byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseGetCustomPropertyDataSize(CCUniverseHandle universe,
                                                                          ref CCUuid propertyIdentifier,
                                                                          out uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseGetCustomPropertyData(CCUniverseHandle universe,
                                                                      ref CCUuid propertyIdentifier,
                                                                      [In] [Out]
                                                                      [MarshalAs(UnmanagedType.LPArray)]
                                                                      byte[] propertyData,
                                                                      uint propertyDataSize
        );

        /// <summary>
        /// Returns a native string handle by out. GetUniverseName reads it through
        /// CCStringHandle.ToString.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseGetName(CCUniverseHandle universe, out CCStringHandle name);

        /// <summary>
        /// channelLevels goes as a pointer to its first byte. channelCount tells the library how
        /// many bytes to read from it.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUniverseSetLevels(CCUniverseHandle universe, UInt16 firstChannel,
                                                          UInt16 channelCount,
                                                          [MarshalAs(UnmanagedType.LPArray)] byte[] channelLevels);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxCreate(CCProjectHandle project, out CCSmokeBoxHandle smokeBox);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxDelete(CCSmokeBoxHandle smokeBox);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxGetIdentifier(CCSmokeBoxHandle smokeBox, out CCUuid identifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxSetCustomPropertyData(CCSmokeBoxHandle smokeBox,
                                                                      ref CCUuid propertyIdentifier,
                                                                      [MarshalAs(UnmanagedType.LPArray)]
                                                                      byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxGetCustomPropertyDataSize(CCSmokeBoxHandle smokeBox,
                                                                          ref CCUuid propertyIdentifier,
                                                                          out uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxGetCustomPropertyData(CCSmokeBoxHandle smokeBox,
                                                                      ref CCUuid propertyIdentifier,
                                                                      [In] [Out]
                                                                      [MarshalAs(UnmanagedType.LPArray)]
                                                                      byte[] propertyData,
                                                                      uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxSetAutoSize(CCSmokeBoxHandle smokeBox,
                                                            [MarshalAs(UnmanagedType.I1)] bool autoSize);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxGetAutoSize(CCSmokeBoxHandle smokeBox,
                                                            [MarshalAs(UnmanagedType.I1)] out bool autoSize);

        /// <summary>
        /// Width, height and depth in that order. CCSmokeBoxGetSize returns them in the same order.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxSetSize(CCSmokeBoxHandle smokeBox, float width, float height,
                                                        float depth);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxGetSize(CCSmokeBoxHandle smokeBox, out float width, out float height,
                                                        out float depth);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxSetGlobalParameters(
            CCProjectHandle project, float speed
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCSmokeBoxGetGlobalParameters(CCProjectHandle project,
                                          out float
                                              speed);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxSetParameters(CCSmokeBoxHandle smokeBox, float density, float variation);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCSmokeBoxGetParameters(CCSmokeBoxHandle smokeBox, out float density,
                                                              out float variation);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetGroupCount(CCGroupHandle group, out uint groupCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetGroups(CCGroupHandle group, uint maxGroupCount,
                                                       [In] [Out] CCGroupHandle[] groups, out uint groupCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetFixtureCount(CCGroupHandle group, out uint fixtureCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetFixtures(CCGroupHandle group, uint maxFixtureCount,
                                                         [In] [Out] CCFixtureHandle[] fixtures,
                                                         out uint fixtureCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetFormCount(CCGroupHandle group, out uint formCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetForms(CCGroupHandle group, uint maxFormCount,
                                                      [In] [Out] CCFormHandle[] forms, out uint formCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetTrussCount(CCGroupHandle group, out uint trussCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCGroupGetTrusses(CCGroupHandle group, uint maxTrussCount,
                                                        [In] [Out] CCTrussHandle[] trusses, out uint trussCount
        );

        /// <summary>
        /// typeIdentifier goes by ref as a pointer to the 16-byte CCUuid. The new handle comes back
        /// by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureCreateByTypeIdentifier(CCProjectHandle project,
                                                                      ref CCUuid typeIdentifier,
                                                                      out CCFixtureHandle fixture
        );

        /// <summary>
        /// The blueprint goes by In ref. Its inline colour array makes it non-blittable, so the
        /// marshaler copies it to native memory for the call and copies nothing back. Its pointer
        /// fields must be valid at that moment.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureCreateWithBlueprint(CCProjectHandle project,
                                                                   [In] ref CCFixtureBlueprint blueprint,
                                                                   out CCFixtureHandle fixture
        );

        /// <summary>
        /// data goes as a pointer to its first byte. dataSize gives how many bytes to read.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureCreateWithData(CCProjectHandle project,
                                                              [MarshalAs(UnmanagedType.LPArray)]
                                                              byte[] data, uint dataSize, out CCFixtureHandle fixture
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureDelete(CCFixtureHandle fixture);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetClass(CCFixtureHandle fixture, out CCFixtureClass fixtureClass);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetIdentifier(CCFixtureHandle fixture, out CCUuid identifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetCustomPropertyData(
            CCFixtureHandle fixture, ref CCUuid propertyIdentifier,
            [MarshalAs(UnmanagedType.LPArray)] byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetCustomPropertyDataSize(
            CCFixtureHandle fixture, ref CCUuid propertyIdentifier, out uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetCustomPropertyData(CCFixtureHandle fixture,
                                                                     ref CCUuid propertyIdentifier,
                                                                     [In] [Out]
                                                                     [MarshalAs(UnmanagedType.LPArray)]
                                                                     byte[] propertyData,
                                                                     uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetConsoleIdentifier(CCFixtureHandle fixture, uint consoleIdentifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetConsoleIdentifier(CCFixtureHandle fixture, out uint consoleIdentifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetTypeIdentifier(CCFixtureHandle fixture, out CCUuid typeIdentifier);

        /// <summary>
        /// Returns two 32-bit revision numbers by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetTypeRevision(CCFixtureHandle fixture, out uint revision,
                                                               out uint definitionRevision
        );

        /// <summary>
        /// make and name come back as native string handles. CCStringHandle.ToString reads their
        /// text.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetMake(CCFixtureHandle fixture, out CCStringHandle make);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetName(CCFixtureHandle fixture, out CCStringHandle name);

        /// <summary>
        /// Counts come back as a byte, limited to 255, and indices into them are bytes as well.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetLightSourceCount(CCFixtureHandle fixture, out byte lightSourceCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetLightSourceOpticsCount(CCFixtureHandle fixture,
                                                                         byte lightSourceIndex, out byte opticsCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetLightSourceOpticsIdentifier(
            CCFixtureHandle fixture, byte lightSourceIndex, byte opticsIndex,
            out CCUuid opticsIdentifier
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetLightSourceOpticsName(CCFixtureHandle fixture, byte lightSourceIndex,
                                                                        byte opticsIndex, out CCStringHandle opticsName
        );

        /// <summary>
        /// minimum and maximum come back by out. FixtureGetZoomMinAndMax returns them as a tuple in
        /// that order.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCFixtureGetLightSourceOpticsFieldAngles(CCFixtureHandle fixture, byte lightSourceIndex, byte opticsIndex,
                                                     out float minimum, out float maximum
            );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetLightSourceOptics(CCFixtureHandle fixture, byte lightSourceIndex,
                                                                    out CCUuid opticsIdentifier
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetLightSourceOptics(CCFixtureHandle fixture, byte lightSourceIndex,
                                                                    ref CCUuid opticsIdentifier
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetControllerCount(CCFixtureHandle fixture, out byte controllerCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetControllerModeCount(CCFixtureHandle fixture, byte controllerIndex,
                                                                      out byte controllerModeCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetControllerModeIdentifier(CCFixtureHandle fixture, byte controllerIndex,
                                                                           byte modeIndex,
                                                                           out CCUuid modeIdentifier
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetControllerModeName(CCFixtureHandle fixture, byte controllerIndex,
                                                                     byte modeIndex, out CCStringHandle modeName
        );

        /// <summary>
        /// space goes as a 32-bit enum. The matrix goes by ref as a pointer to 64 bytes.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetTransformation(CCFixtureHandle fixture,
                                                                 CCFixtureTransformationSpace space,
                                                                 ref CCTransformation transformation
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetTransformation(CCFixtureHandle fixture,
                                                                 CCFixtureTransformationSpace space,
                                                                 out CCTransformation transformation
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetDiameter(CCFixtureHandle fixture, float diameter);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetDiameter(CCFixtureHandle fixture, out float diameter);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetThrowsLight(CCFixtureHandle fixture,
                                                              [MarshalAs(UnmanagedType.I1)] bool throwsLight
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetThrowsLight(CCFixtureHandle fixture,
                                                              [MarshalAs(UnmanagedType.I1)] out bool throwsLight
        );

        /// <summary>
        /// controllerIndex is a byte and channel is unsigned 16-bit.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetControllerPatch(CCFixtureHandle fixture, byte controllerIndex,
                                                                  CCUniverseHandle universe, ushort channel
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetControllerPatch(CCFixtureHandle fixture, byte controllerIndex,
                                                                  out CCUniverseHandle universe, out ushort channel
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetControllerMode(CCFixtureHandle fixture, byte controllerIndex,
                                                                 ref CCUuid modeIdentifier
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetControllerMode(CCFixtureHandle fixture, byte controllerIndex,
                                                                 out CCUuid modeIdentifier
        );

        /// <summary>
        /// All three flags are one-byte bools, in pan, tilt, pitch order.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetMotionOptions(
            CCFixtureHandle fixture, [MarshalAs(UnmanagedType.I1)] bool invertPan,
            [MarshalAs(UnmanagedType.I1)] bool invertTilt, [MarshalAs(UnmanagedType.I1)] bool invertPitch
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetMotionOptions(
            CCFixtureHandle fixture, [MarshalAs(UnmanagedType.I1)] out bool invertPan,
            [MarshalAs(UnmanagedType.I1)] out bool invertTilt, [MarshalAs(UnmanagedType.I1)] out bool invertPitch
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetSelected(CCFixtureHandle fixture,
                                                           [MarshalAs(UnmanagedType.I1)] bool selected
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetSelected(CCFixtureHandle fixture,
                                                           [MarshalAs(UnmanagedType.I1)] out bool selected);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetUnit(CCFixtureHandle fixture, CCStringHandle unit);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetUnit(CCFixtureHandle fixture, out CCStringHandle unit);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetNote(CCFixtureHandle fixture, CCStringHandle note);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetNote(CCFixtureHandle fixture, out CCStringHandle note);

        /// <summary>
        /// channel is a signed 32-bit integer here, unlike the unsigned 16-bit patch channel.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetChannel(CCFixtureHandle fixture, Int32 channel);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetChannel(CCFixtureHandle fixture, out Int32 channel);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetCircuit(CCFixtureHandle fixture, CCStringHandle circuit);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetCircuit(CCFixtureHandle fixture, out CCStringHandle circuit);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetZoom(CCFixtureHandle fixture, float angle);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetZoom(CCFixtureHandle fixture, out float angle);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCFixtureSetSharpness(CCFixtureHandle fixture,
                                  float
                                      sharpness);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCFixtureGetSharpness(CCFixtureHandle fixture,
                                  out float
                                      sharpness);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetFilterCount(CCFixtureHandle fixture, out uint filterCount);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetFilters(CCFixtureHandle fixture, uint maxFilterCount,
                                                          [In] [Out] CCFilterHandle[] filters,
                                                          out uint filterCount
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureAddFilter(CCFixtureHandle fixture, CCFilterHandle filter);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureRemoveAndDeleteFilter(CCFixtureHandle fixture, CCFilterHandle filter);

        /// <summary>
        /// The offsets are signed 16-bit, -32768 to 32767, unlike the unsigned positions of
        /// CCViewSetOverlay.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureSetOverlay(
            CCFixtureHandle fixture, byte index, short offsetX, short offsetY, CCImageHandle overlayImage

        );

        /// <summary>
        /// The world coordinate goes by ref. Pan and tilt come back by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFixtureGetNearestPanAndTiltForCoordinate(CCFixtureHandle fixture,
                                                                                 ref CCCoordinate worldCoordinate,
                                                                                 out float pan,
                                                                                 out float tilt
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterCreate(CCProjectHandle project, out CCFilterHandle filter);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterDelete(CCFilterHandle filter);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterSetMake(CCFilterHandle filter, CCStringHandle make);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterGetMake(CCFilterHandle filter, out CCStringHandle make);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterSetName(CCFilterHandle filter, CCStringHandle name);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterGetName(CCFilterHandle filter, out CCStringHandle name);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterSetColour(CCFilterHandle filter, ref CCColour colour);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterGetColour(CCFilterHandle filter, out CCColour colour);

        /// <summary>
        /// Horizontal then vertical, the order FilterSetFrost passes them.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCFilterSetFrost(CCFilterHandle filter, float horizontalFrost,
                             float
                                 verticalFrost);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFilterGetFrost(CCFilterHandle filter, out float horizontalFrost,
                                                       out float verticalFrost
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialCreate(CCProjectHandle project, out CCMaterialHandle material);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialDelete(CCMaterialHandle material);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialGetIdentifier(CCMaterialHandle material, out CCUuid identifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialSetCustomPropertyData(
            CCMaterialHandle material, ref CCUuid propertyIdentifier, [MarshalAs(UnmanagedType.LPArray)]
            byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialGetCustomPropertyDataSize(
            CCMaterialHandle material, ref CCUuid propertyIdentifier, out uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialGetCustomPropertyData(
            CCMaterialHandle material, ref CCUuid propertyIdentifier,
            [In] [Out] [MarshalAs(UnmanagedType.LPArray)] byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialSetName(CCMaterialHandle material, CCStringHandle name);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialGetName(CCMaterialHandle material, out CCStringHandle name);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialSetColour(CCMaterialHandle material, ref CCColour colour);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialGetColour(CCMaterialHandle material, out CCColour colour);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialSetTransparency(CCMaterialHandle material, float transparency);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMaterialGetTransparency(CCMaterialHandle material, out float transparency);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormDelete(CCFormHandle form);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetIdentifier(CCFormHandle form, out CCUuid identifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormSetCustomPropertyData(
            CCFormHandle form, ref CCUuid propertyIdentifier,
            [MarshalAs(UnmanagedType.LPArray)] byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetCustomPropertyDataSize(
            CCFormHandle form, ref CCUuid propertyIdentifier, out uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetCustomPropertyData(
            CCFormHandle form, ref CCUuid propertyIdentifier,
            [In] [Out] [MarshalAs(UnmanagedType.LPArray)] byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetType(CCFormHandle form, out CCFormType type);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormSetSelected(CCFormHandle form,
                                                        [MarshalAs(UnmanagedType.I1)] bool selected);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetSelected(CCFormHandle form,
                                                        [MarshalAs(UnmanagedType.I1)] out bool selected);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormSetHidden(CCFormHandle form, [MarshalAs(UnmanagedType.I1)] bool hidden);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetHidden(CCFormHandle form,
                                                      [MarshalAs(UnmanagedType.I1)] out bool hidden);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormSetCastsShadows(CCFormHandle form,
                                                            [MarshalAs(UnmanagedType.I1)] bool castsShadows
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetCastsShadows(CCFormHandle form,
                                                            [MarshalAs(UnmanagedType.I1)] out bool castsShadows
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormSetTransformation(CCFormHandle form,
                                                              ref CCTransformation transformation
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetTransformation(CCFormHandle form, out CCTransformation transformation);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormSetMaterial(CCFormHandle form, CCMaterialHandle material);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCFormGetMaterial(CCFormHandle form, out CCMaterialHandle material);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCBoxFormCreate(CCProjectHandle project, out CCFormHandle boxForm);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCBoxFormSetDimensions(CCFormHandle boxForm,
                                                             ref CCBoxFormDimensions dimensions);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCBoxFormGetDimensions(CCFormHandle boxForm, out CCBoxFormDimensions dimensions
        );

        /// <summary>
        /// The truss type goes as a 32-bit enum. The new handle comes back by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussCreate(CCProjectHandle project, CCTrussType type, out CCTrussHandle truss);

        /// <summary>
        /// Same data-and-size shape as CCFixtureCreateWithData.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussCreateWithData(CCProjectHandle project,
                                                            [MarshalAs(UnmanagedType.LPArray)]
                                                            byte[] data, uint dataSize, out CCTrussHandle truss
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussDelete(CCTrussHandle truss);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetIdentifier(CCTrussHandle truss, out CCUuid identifier);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussSetCustomPropertyData(
            CCTrussHandle truss, ref CCUuid propertyIdentifier, [MarshalAs(UnmanagedType.LPArray)]
            byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetCustomPropertyDataSize(
            CCTrussHandle truss, ref CCUuid propertyIdentifier, out uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetCustomPropertyData(
            CCTrussHandle truss, ref CCUuid propertyIdentifier,
            [In] [Out] [MarshalAs(UnmanagedType.LPArray)] byte[] propertyData, uint propertyDataSize
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetType(CCTrussHandle truss, out CCTrussType type);

        /// <summary>
        /// Passes the five truss dimensions by ref.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussSetDimensions(CCTrussHandle truss, ref CCTrussDimensions dimensions);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetDimensions(CCTrussHandle truss, out CCTrussDimensions dimensions);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussSetSelected(CCTrussHandle truss,
                                                         [MarshalAs(UnmanagedType.I1)] bool selected);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetSelected(CCTrussHandle truss,
                                                         [MarshalAs(UnmanagedType.I1)] out bool selected);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussSetHidden(CCTrussHandle truss, [MarshalAs(UnmanagedType.I1)] bool hidden);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetHidden(CCTrussHandle truss,
                                                       [MarshalAs(UnmanagedType.I1)] out bool hidden);

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussSetCastsShadows(CCTrussHandle truss,
                                                             [MarshalAs(UnmanagedType.I1)] bool castsShadows
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetCastsShadows(CCTrussHandle truss,
                                                             [MarshalAs(UnmanagedType.I1)] out bool castsShadows
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussSetTransformation(CCTrussHandle truss, ref CCTransformation transformation
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTrussGetTransformation(CCTrussHandle truss, out CCTransformation transformation
        );

        /// <summary>
        /// Parses a native string into a CCUuid. The wrappers above give it a Guid's text through a
        /// CCString that they dispose afterwards.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUuidFromString(CCStringHandle str, out CCUuid uuid);

        /// <summary>
        /// The reverse of CCUuidFromString: returns a native string handle for the identifier's
        /// text.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCUuidToString(ref CCUuid uuid, out CCStringHandle ccString);

        /// <summary>
        /// Both coordinates go by ref. The distance comes back by out as a float.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult
            CCDistanceBetweenCoordinates(ref CCCoordinate c1, ref CCCoordinate c2, out float distance);

        /// <summary>
        /// Turns a camera position and focus into pan and tilt, both returned by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCCameraPositionAndFocusToPanAndTilt(ref CCCoordinate position,
                                                                           ref CCCoordinate focus, out float pan,
                                                                           out float tilt
        );

        /// <summary>
        /// The counterpart of CCCameraPositionAndFocusToPanAndTilt: it builds a position from a
        /// focus, pan, tilt and distance.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]

        public static extern CCResult CCCameraFocusPanTiltAndDistanceToPosition(ref CCCoordinate focus,
                                                                                float pan, float tilt, float distance,
                                                                                out CCCoordinate position
        );

        /// <summary>
        /// Used by TransformationFromPositionAndAngles. Both inputs go by ref, and the matrix comes
        /// back by out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCTransformationFromPositionAndAngles(
            ref CCCoordinate position, ref CCAngles angles, out CCTransformation transformation
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCPositionFromTransformation(ref CCTransformation transformation,
                                                                   out CCCoordinate coordinate
        );

        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCAnglesFromTransformation(ref CCTransformation transformation,
                                                                 out CCAngles angles
        );

        /// <summary>
        /// Used by MultiplyTransformations. Both operands go by ref, and the product comes back by
        /// out.
        /// </summary>
        [DllImport("Capture.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern CCResult CCMultiplyTransformations(ref CCTransformation left, ref CCTransformation right,
                                                                out CCTransformation result
        );
    };
}
