/*
 * Wraps the Windows power-profile functions in powrprof.dll so power schemes and their settings
 * can be read, enumerated and written using Guids and managed values. Each call copies its Guids
 * into unmanaged memory and runs the native function through a ReadDataFunc or WriteDataFunc
 * delegate. It then checks the returned code and frees the memory in finally blocks. Reads share
 * one TryReadPowerValue core: it asks for the buffer size first, then reads and converts the
 * result to a string or a structure. The enumeration and possible-value methods are lazy loops
 * over an index that stop when the native side reports no more items.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace DeSleeper.Library.PowerManagement
{
	/// <summary>
	/// Every member is static and nothing is kept between calls, so each call allocates and frees
	/// its own unmanaged memory.
	/// </summary>
	class VistaPowerHelper
	{
		#region PInvoke
		/// <summary>
		/// Returned by the size-query call when no buffer is passed; TryReadPowerValue treats it as
		/// the expected answer to that first call, not as an error.
		/// </summary>
		private const Int32 ERROR_MORE_DATA = 234;
		/// <summary>
		/// Returned once an index is past the last item; TryReadPowerValue turns it into a false
		/// result, which is what ends the enumeration loops.
		/// </summary>
		private const Int32 ERROR_NO_MORE_ITEMS = 259;

		/// <summary>
		/// Every import returns the Win32 error code directly, and the code below checks that
		/// return value rather than the last-error value.
		/// </summary>
		[DllImport("powrprof.dll", EntryPoint = "PowerEnumerate", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerEnumerate(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, POWER_DATA_ACCESSOR accessFlags, UInt32 index, IntPtr buffer, ref UInt32 bufferSize);
		[DllImport("powrprof.dll", EntryPoint = "PowerGetActiveScheme", SetLastError = true)]
		private static extern UInt32 _powerGetActiveScheme(IntPtr rootPowerKey, ref IntPtr activeSchemeGuid);
		[DllImport("powrprof.dll", EntryPoint = "PowerSetActiveScheme", SetLastError = true)]
		private static extern UInt32 _powerSetActiveScheme(IntPtr rootPowerKey, IntPtr schemeGuid);
		[DllImport("powrprof.dll", EntryPoint = "PowerDuplicateScheme", SetLastError = true)]
		private static extern UInt32 _powerDuplicateScheme(IntPtr rootPowerKey, IntPtr sourceSchemeGuid, ref IntPtr destinationSchemeGuid);
		/// <summary>
		/// Callers pass IntPtr.Zero for the type argument, so the setting's data type is never
		/// requested.
		/// </summary>
		[DllImport("powrprof.dll", EntryPoint = "PowerReadACValue", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadACValue(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr type, IntPtr buffer, ref UInt32 bufferSize);
		/// <summary>
		/// The index reads write a single 32-bit value into valueIndex, so the callers give them a
		/// buffer of sizeof(UInt32) and skip the size query.
		/// </summary>
		[DllImport("powrprof.dll", EntryPoint = "PowerReadACValueIndex", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadACValueIndex(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr valueIndex);
		[DllImport("powrprof.dll", EntryPoint = "PowerReadDCValue", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadDCValue(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr type, IntPtr buffer, ref UInt32 bufferSize);
		[DllImport("powrprof.dll", EntryPoint = "PowerReadDCValueIndex", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadDCValueIndex(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr valueIndex);
		[DllImport("powrprof.dll", EntryPoint = "PowerReadFriendlyName", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadFriendlyName(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr buffer, ref UInt32 bufferSize);
		[DllImport("powrprof.dll", EntryPoint = "PowerReadDescription", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadDescription(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr buffer, ref UInt32 bufferSize);
		/// <summary>
		/// Takes no scheme argument, which is why getPossibleValue drops the scheme pointer when it
		/// calls this.
		/// </summary>
		[DllImport("powrprof.dll", EntryPoint = "PowerReadPossibleValue", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerReadPossibleValue(IntPtr rootPowerKey, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr type, UInt32 index, IntPtr buffer, ref UInt32 bufferSize);
		[DllImport("powrprof.dll", EntryPoint = "PowerWriteACValueIndex", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerWriteACValueIndex(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, UInt32 valueIndex);
		[DllImport("powrprof.dll", EntryPoint = "PowerWriteDCValueIndex", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerWriteDCValueIndex(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, UInt32 valueIndex);
		[DllImport("powrprof.dll", EntryPoint = "PowerWriteDescription", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerWriteDescription(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr buffer, UInt32 bufferSize);
		[DllImport("powrprof.dll", EntryPoint = "PowerWriteFriendlyName", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern UInt32 _powerWriteFriendlyName(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr settingGuid, IntPtr buffer, UInt32 bufferSize);
		#endregion PInvoke

		/// <summary>
		/// Common shape for the native readers, so the size query and the read run through one code
		/// path in TryReadPowerValue; the root key is always passed as IntPtr.Zero.
		/// </summary>
		internal delegate UInt32 ReadDataFunc(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize);
		/// <summary>
		/// The name and description write imports match this shape directly; the index writers are
		/// wrapped so they read their value out of the buffer.
		/// </summary>
		internal delegate UInt32 WriteDataFunc(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, UInt32 bufferSize);

		#region General
		/// <summary>
		/// The native call stores the address of a Guid in guidPtr; the Guid is copied into a
		/// managed value and the block freed. If the call fails, guidPtr can stay zero, and
		/// FreeHGlobal does nothing with IntPtr.Zero.
		/// </summary>
		internal static Guid GetActiveScheme()
		{
			IntPtr guidPtr = IntPtr.Zero;
			try
			{
				UInt32 result = _powerGetActiveScheme(IntPtr.Zero, ref guidPtr);
				throwIfWin32Error(result, "Error retrieving currently active power scheme.");
				return (Guid)Marshal.PtrToStructure(guidPtr, typeof(Guid));
			}
			finally { Marshal.FreeHGlobal(guidPtr); }
		}

		/// <summary>
		/// The Guid is copied into an unmanaged block because the native function takes a pointer;
		/// the block is freed whether or not the call succeeds.
		/// </summary>
		internal static void SetActiveScheme(Guid guid)
		{
			IntPtr guidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(guid));
			try
			{
				Marshal.StructureToPtr(guid, guidPtr, false);
				UInt32 result = _powerSetActiveScheme(IntPtr.Zero, guidPtr);
				throwIfWin32Error(result, "Error retrieving currently active power scheme.");
			}
			finally { Marshal.FreeHGlobal(guidPtr); }
		}

		/// <summary>
		/// Returns the Guid of the new copy. The source Guid lives in memory this method allocates,
		/// while the native call supplies the destination block; both are released in the finally
		/// block.
		/// </summary>
		internal static Guid DuplicateScheme(Guid sourceGuid)
		{
			IntPtr sourceGuidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(sourceGuid));
			IntPtr destGuidPtr = IntPtr.Zero;
			try
			{
				Marshal.StructureToPtr(sourceGuid, sourceGuidPtr, false);
				UInt32 result = _powerDuplicateScheme(IntPtr.Zero, sourceGuidPtr, ref destGuidPtr);
				throwIfWin32Error(result, "Error retrieving currently active power scheme.");
				return (Guid)Marshal.PtrToStructure(destGuidPtr, typeof(Guid));
			}
			finally
			{
				Marshal.FreeHGlobal(sourceGuidPtr);
				Marshal.FreeHGlobal(destGuidPtr);
			}
		}
		#endregion General

		#region Enumeration
		/// <summary>
		/// Lazy: no native call happens until the sequence is iterated, and each step makes two
		/// native calls (the size query, then the read) for index i. Iteration ends on
		/// ERROR_NO_MORE_ITEMS; any other native error throws in the middle of the iteration.
		/// </summary>
		internal static IEnumerable<T> GetPowerEnumeration<T>(Guid schemeGuid, Guid subgroupGuid, POWER_DATA_ACCESSOR accessType)
		{
			for (int i = 0; true; i++)
			{
				// get the next enumeration value
				T value;
				if (!getPowerEnumerationValue(schemeGuid, subgroupGuid, accessType, i, out value)) break;
				yield return value;
			}
		}

		/// <summary>
		/// Passes Guid.Empty for the setting, so its pointer is IntPtr.Zero, and a buffer size of
		/// 0, which forces the size query. The anonymous method captures accessType and index so
		/// the enumerate call fits the ReadDataFunc shape.
		/// </summary>
		private static Boolean getPowerEnumerationValue<T>(Guid schemeGuid, Guid subgroupGuid, POWER_DATA_ACCESSOR accessType, int index, out T value)
		{
			// just call is as normal except with a call are custom function for getting a value from the buffer
			return TryReadPowerValue(schemeGuid, subgroupGuid,
				Guid.Empty,
				delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize)
				{
					return _powerEnumerate(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, accessType, (UInt32)index, buffer, ref bufferSize);
				},
				out value, 0);
		}
		#endregion Enumeration

		#region Possible Values
		/// <summary>
		/// Same lazy pattern as GetPowerEnumeration, with indexes 0, 1, 2 and so on until no more
		/// items. T must match the layout of the stored values, since each one is converted with
		/// PtrToStructure or read as a string.
		/// </summary>
		internal static IEnumerable<T> GetPossibleValues<T>(Guid subgroupGuid, Guid settingGuid)
		{
			for (int i = 0; true; i++)
			{
				// get a possible value 
				T value;
				if (!getPossibleValue(subgroupGuid, settingGuid, i, out value)) break;
				yield return value;
			}
		}

		/// <summary>
		/// The scheme is Guid.Empty, so its pointer is zero, and the delegate ignores it anyway.
		/// </summary>
		private static Boolean getPossibleValue<T>(Guid subgroupGuid, Guid settingGuid, int index, out T value)
		{
			// just call is as normal except with a call are custom function for getting a value from the buffer
			return TryReadPowerValue(Guid.Empty, subgroupGuid,
				settingGuid,
				delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize)
				{
					return _powerReadPossibleValue(rootPowerKey, subgroupGuidPtr, settingGuidPtr, IntPtr.Zero, (UInt32)index, buffer, ref bufferSize);
				},
				out value, 0);
		}
		#endregion Possible Values

		#region Reading
		/// <summary>
		/// Throws ArgumentException only when the native side reports no more items; other native
		/// failures come out of TryReadPowerValue as InvalidOperationException.
		/// </summary>
		internal static T ReadPowerValue<T>(Guid schemeGuid, Guid subgroupGuid, Guid settingGuid, PowerValueType valueType)
		{
			T result;
			
			// use the overload to get the value, but throw because we didn't find one
			if (!TryReadPowerValue(schemeGuid, subgroupGuid, settingGuid, valueType, out result))
				throw new ArgumentException(String.Format(CultureInfo.CurrentUICulture, "Setting {0} was not found for scheme {1}.", settingGuid, schemeGuid));
			return result;
		}
		
		/// <summary>
		/// Picks the native reader from valueType and hands it, with a starting buffer size, to the
		/// core overload.
		/// </summary>
		internal static Boolean TryReadPowerValue<T>(Guid schemeGuid, Guid subgroupGuid, Guid settingGuid, PowerValueType valueType, out T value)
		{
			ReadDataFunc readFunc;
			UInt32 bufferSize = 0;
			// we always know the type we are going to read
			// based on the valueType
			switch (valueType)
			{
				// Raw AC and DC reads leave bufferSize at 0, so the core overload first asks the
				// native side how large the value is.
				case PowerValueType.AC:
					readFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize_)
					{
						return _powerReadACValue(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, IntPtr.Zero, buffer, ref bufferSize_);
					};
					break;
				case PowerValueType.ACIndex:
					// An index is a fixed four-byte value, so presetting the size skips the size
					// query; the delegate ignores bufferSize_.
					bufferSize = sizeof(UInt32);
					readFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize_)
					{
						return _powerReadACValueIndex(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, buffer);
					};
					break;
				case PowerValueType.DC:
					readFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize_)
					{
						return _powerReadDCValue(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, IntPtr.Zero, buffer, ref bufferSize_);
					};
					break;
				case PowerValueType.DCIndex:
					bufferSize = sizeof(UInt32);
					readFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize_)
					{
						return _powerReadDCValueIndex(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, buffer);
					};
					break;
				// Names and descriptions are strings of unknown length, so they also go through
				// the size query.
				case PowerValueType.FriendlyName:
					readFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize_)
					{
						return _powerReadFriendlyName(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, buffer, ref bufferSize_);
					};
					break;
				case PowerValueType.Description:
					readFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, ref UInt32 bufferSize_)
					{
						return _powerReadDescription(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, buffer, ref bufferSize_);
					};
					break;
				default:
					// Reached only by a value outside the six named ones, such as a cast integer.
					throw new ArgumentOutOfRangeException("valueType", valueType, "Unsupported power value type.");
			}
			return TryReadPowerValue(schemeGuid, subgroupGuid, settingGuid, readFunc, out value, bufferSize);
		}
		
		/// <summary>
		/// Two-call protocol: with bufferSize 0, func is first called with a null buffer to learn
		/// the size. ERROR_NO_MORE_ITEMS returns false, ERROR_MORE_DATA or success goes on, and any
		/// other code throws. The second call fills a buffer of the reported size. All three Guid
		/// pointers are freed in the finally block, including when a read throws.
		/// </summary>
		internal static Boolean TryReadPowerValue<T>(Guid schemeGuid, Guid subgroupGuid, Guid settingGuid, ReadDataFunc func, out T value, UInt32 bufferSize)
		{
			IntPtr schemeGuidPtr = IntPtr.Zero;
			IntPtr subgroupGuidPtr = IntPtr.Zero;
			IntPtr settingGuidPtr = IntPtr.Zero;
			try
			{
				// build the pointers we will need to read the values
				schemeGuidPtr = guidToPtr(schemeGuid);
				subgroupGuidPtr = guidToPtr(subgroupGuid);
				settingGuidPtr = guidToPtr(settingGuid);
				// get the required buffer size if not specified
				if (bufferSize == 0)
				{
					UInt32 requestResult = func(IntPtr.Zero, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, IntPtr.Zero, ref bufferSize);
					if (requestResult == ERROR_NO_MORE_ITEMS)
					{
						value = default(T);
						return false;
					}
					if (requestResult != ERROR_MORE_DATA)
						throwIfWin32Error(requestResult, String.Format(CultureInfo.InstalledUICulture,
							"Unable to retrieve buffer size while reading power value. ({0}, {1}, {2})", schemeGuid, subgroupGuid, settingGuid));
				}
				// allocate the buffer and get the data we requested
				IntPtr buffer = Marshal.AllocHGlobal((Int32)bufferSize);
				try
				{
					// A second ERROR_NO_MORE_ITEMS here also yields false. On success the buffer
					// is converted: strings as null-terminated UTF-16, any other T through
					// PtrToStructure, so T must match the native data, for example UInt32 for an
					// index or Guid for an enumerated item.
					UInt32 readResult = func(IntPtr.Zero, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, buffer, ref bufferSize);
					if (readResult == ERROR_NO_MORE_ITEMS)
					{
						value = default(T);
						return false;
					}
					throwIfWin32Error(readResult, String.Format(CultureInfo.InstalledUICulture,
						"Unable to retrieve value while reading power value. ({0}, {1}, {2})", schemeGuid, subgroupGuid, settingGuid));
					// if this is a string convert it
					if (typeof(T) == typeof(String))
						value = (T)(Object)Marshal.PtrToStringUni(buffer);
					else value = (T)Marshal.PtrToStructure(buffer, typeof(T));
					return true;
				}
				finally { Marshal.FreeHGlobal(buffer); }
			}
			finally
			{
				// guidToPtr returned IntPtr.Zero for Guid.Empty, and FreeHGlobal does nothing with
				// it, so all three are freed without checks.
				Marshal.FreeHGlobal(schemeGuidPtr);
				Marshal.FreeHGlobal(subgroupGuidPtr);
				Marshal.FreeHGlobal(settingGuidPtr);
			}
		}
		#endregion Reading

		#region Writing
		/// <summary>
		/// Raw AC and DC values are not written directly: they are mapped to the index of a
		/// possible value and written as that index. The IComparable&lt;T&gt; constraint is used
		/// only for this mapping.
		/// </summary>
		internal static void WritePowerValue<T>(Guid schemeGuid, Guid subgroupGuid, Guid settingGuid, PowerValueType valueType, T value)
			where T : IComparable<T>
		{
			WriteDataFunc writeFunc;
			// we always know the type we are going to write
			// based on the valueType
			switch (valueType)
			{
				case PowerValueType.AC:
				case PowerValueType.DC:
					// actualIndex counts the possible values smaller than the requested one. With
					// possible values 60, 300 and 600 and a request of 200, 60 is skipped (index
					// becomes 1) and 300 stops the loop. Index 1 is written, so the stored value
					// rounds up to 300.
					UInt32 actualIndex = 0;
					// try to find the first value that is greater than or equal to the one we want
					foreach (T possibleValue in GetPossibleValues<T>(subgroupGuid, settingGuid))
					{
						if (possibleValue.CompareTo(value) >= 0)
							break;
						actualIndex++;
					}
					// valueType + 1 relies on the enum order: AC (0) becomes ACIndex (1) and DC
					// (2) becomes DCIndex (3). The index goes through the recursive call as a
					// UInt32.
					WritePowerValue(schemeGuid, subgroupGuid, settingGuid, valueType + 1, actualIndex);
					return;
				case PowerValueType.ACIndex:
					// The index writers take the value itself, not a pointer, so the delegate
					// reads back the four bytes that writePowerValue marshalled into the buffer.
					writeFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, UInt32 bufferSize)
					{
						return _powerWriteACValueIndex(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, (UInt32)Marshal.ReadInt32(buffer));
					};
					break;
				case PowerValueType.DCIndex:
					writeFunc = delegate(IntPtr rootPowerKey, IntPtr schemeGuidPtr, IntPtr subgroupGuidPtr, IntPtr settingGuidPtr, IntPtr buffer, UInt32 bufferSize)
					{
						return _powerWriteDCValueIndex(rootPowerKey, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, (UInt32)Marshal.ReadInt32(buffer));
					};
					break;
				case PowerValueType.FriendlyName:
					// The method group fits WriteDataFunc as it is; the buffer holds the UTF-16
					// string that writePowerValue built.
					writeFunc = _powerWriteFriendlyName;
					break;
				case PowerValueType.Description:
					writeFunc = _powerWriteDescription;
					break;
				default:
					throw new ArgumentOutOfRangeException("valueType", valueType, "Unsupported power value type.");
			}
			writePowerValue(schemeGuid, subgroupGuid, settingGuid, writeFunc, value);
		}

		/// <summary>
		/// Copies value into unmanaged memory, a string through StringToHGlobalUni and anything
		/// else through StructureToPtr. It then calls func with that buffer and its size in bytes;
		/// for a UInt32 index that is 4 bytes. Every block is freed in a finally, even if the
		/// native call fails.
		/// </summary>
		private static void writePowerValue<T>(Guid schemeGuid, Guid subgroupGuid, Guid settingGuid, WriteDataFunc func, T value)
		{
			IntPtr schemeGuidPtr = IntPtr.Zero;
			IntPtr subgroupGuidPtr = IntPtr.Zero;
			IntPtr settingGuidPtr = IntPtr.Zero;
			try
			{
				// build the pointers we will need to read the values
				schemeGuidPtr = guidToPtr(schemeGuid);
				subgroupGuidPtr = guidToPtr(subgroupGuid);
				settingGuidPtr = guidToPtr(settingGuid);
				// Starts at zero so the inner finally can still call FreeHGlobal if allocation or
				// marshalling throws first.
				IntPtr buffer = IntPtr.Zero;
				String valueString = value as String;
				// The string size counts the terminating null, as the API asks. For "Sleep" that is
				// 6 * 2 = 12 bytes, all that StringToHGlobalUni writes.
				Int32 bufferSize = valueString == null ? Marshal.SizeOf(value) : (valueString.Length + 1) * sizeof(Char);
				try
				{
					if (valueString != null)
						buffer = Marshal.StringToHGlobalUni(valueString);
					else
					{
						buffer = Marshal.AllocHGlobal(bufferSize);
						Marshal.StructureToPtr(value, buffer, false);
					}
					UInt32 writeResult = func(IntPtr.Zero, schemeGuidPtr, subgroupGuidPtr, settingGuidPtr, buffer, (UInt32)bufferSize);
					throwIfWin32Error(writeResult, "Unable to write power value.");
				}
				finally { Marshal.FreeHGlobal(buffer); }
			}
			finally
			{
				Marshal.FreeHGlobal(schemeGuidPtr);
				Marshal.FreeHGlobal(subgroupGuidPtr);
				Marshal.FreeHGlobal(settingGuidPtr);
			}
		}
		#endregion Writing

		#region Utility Methods
		/// <summary>
		/// Guid.Empty maps to a null pointer, which the callers use to leave a scheme, subgroup or
		/// setting unspecified. Any other Guid is copied into a block the caller must free with
		/// FreeHGlobal.
		/// </summary>
		private static IntPtr guidToPtr(Guid guid)
		{
			if (guid == Guid.Empty) return IntPtr.Zero;
			IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(guid));
			Marshal.StructureToPtr(guid, ptr, false);
			return ptr;
		}

		/// <summary>
		/// Only a zero return counts as success. The Win32Exception is built from the returned
		/// code, not from the last-error value, and becomes the inner exception under the caller's
		/// message.
		/// </summary>
		private static void throwIfWin32Error(UInt32 result, String message)
		{
			if (result != 0)
				throw new InvalidOperationException(message, new Win32Exception((int)result));
		}
		#endregion Utility Methods		
	}
}
