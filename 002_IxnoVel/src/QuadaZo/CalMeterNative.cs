/*
 * Wraps one colour meter opened through the native CalMANv6.dll library behind the ICalMeter
 * interface, using P/Invoke declarations with the cdecl convention. A constructor asks the library
 * for a meter handle, and every instance member that talks to the device passes that handle back
 * to a native call, until Dispose or the finalizer releases it. Most properties throw
 * SDK_Exception carrying the code from CalDLL.GetError when a native call reports failure, while
 * the measurement getters and several methods return zero or false instead. String results come
 * back in fixed byte buffers that are decoded as ASCII and trimmed. The static listing methods
 * need no handle and can run before any meter is created.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using CalAppPlatform;

namespace QuadaZo
{
	/// <summary>
	/// The only per-instance state is the native handle, the disposed flag and two cached integers;
	/// every other getter makes a fresh native call instead of reading a field.
	/// </summary>
	public class CalMeterNative : ICalMeter, IDisposable, System.ComponentModel.INotifyPropertyChanged
	{
		// defined as an integer per se ( 0, 1, 2 )
		private int buttonVal = 0;
		/// <summary>
		/// Set once the native handle has been destroyed, so a second Dispose call does not destroy
		/// it again.
		/// </summary>
		private bool _disposed;

		#region DLL wrapper
		/// <summary>
		/// Fills the caller's buffer with the meter list and updates length through the ref
		/// argument; the last argument is the serial mask passed through from GetMeterListFull.
		/// </summary>
		[DllImport( "CalMANv6.dll", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi )]
		private static extern bool CM_SDK_Meter_List( byte[] list, ref Int32 length, Int32 sc_Meter_ );

		/// <summary>
		/// Both create calls write the new native handle through the ref argument, which is how
		/// _Meter_Handle receives its value in the constructors.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_Create( ref IntPtr handle, Int32 sc_Meter_ );
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_CreateWithSerialNumber( ref IntPtr handle, Int32 sc_Meter_, Int32 serialNumber );
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_Destroy( ref IntPtr handle );

		/// <summary>
		/// This int overload and the MeterSyncModes overload further down bind to the same exported
		/// entry point, as do the two GetSyncType declarations; MeterSyncMode uses the int pair and
		/// does the enum cast itself.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_SetSyncType( IntPtr handle, Int32 sc_sync );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSyncType( IntPtr handle, ref Int32 sc_sync );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_ReadXYZ( IntPtr handle );


		/// <summary>
		/// The byte[] arguments of the string calls carry no length, so the buffer sizes chosen by
		/// the properties (1024 or 4096 bytes) are the only room the native side has to write into.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetName( IntPtr handle, byte[] name ); 

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSerialNumber( IntPtr handle, byte[] name ); 

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetDeviceSerialNumber( IntPtr handle, byte[] name );

		/// <summary>
		/// In the ref bool queries the function result says whether the call worked and the ref
		/// argument carries the device's answer; with default marshalling a C# bool maps to a
		/// four-byte Win32 BOOL.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsTristimulus( IntPtr handle, ref bool result );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsConnected( IntPtr handle, ref bool result );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsSpectrometer( IntPtr handle, ref bool result );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSpectrumBase( IntPtr handle, ref UInt32 result ); 

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSpectrumSize( IntPtr handle, ref UInt32 result );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSpectrumIncrement( IntPtr handle, ref UInt32 result );

		/// <summary>
		/// Reads one spectrum sample, chosen by index, into the ref double; GetSpectrumIntensity
		/// passes the caller's index cast to UInt32.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSpectrum( IntPtr handle, ref double spectrum, UInt32 index );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetLowLightHandler( IntPtr handle, bool enable );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetLowLightHandler( IntPtr handle, ref bool enable );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetLowExposure( IntPtr handle, double exposure );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetLowExposure( IntPtr handle, ref double exposure );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetLowTrigger( IntPtr handle, double trigger );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetLowTrigger( IntPtr handle, ref double trigger );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetHighExposure( IntPtr handle, double exposure );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetHighExposure( IntPtr handle, ref double exposure );

		/// <summary>
		/// The enum crosses as its underlying integer, by value or by reference, so the native side
		/// and MeterInternalLumaUnits must agree on the numbering.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetUnit( IntPtr handle,ref MeterInternalLumaUnits unit );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetUnit( IntPtr handle, MeterInternalLumaUnits unit );

		/// <summary>
		/// Receives ButtonAction values reinterpreted as uint, so a negative int such as -1 arrives
		/// as 4294967295.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetButton( IntPtr handle, uint button );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_HasButton( IntPtr handle, ref bool hasbutton );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsButtonPressed( IntPtr handle, ref bool buttonpressed );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetIsPointer( IntPtr handle, ref bool ispointer );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetPointer( IntPtr handle, ref bool pointer );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetPointer( IntPtr handle, bool pointer );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetIsIndicator( IntPtr handle, ref bool indicator );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetIndicator( IntPtr handle, ref bool indicator );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetIndicator( IntPtr handle, bool indicator );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsProjector( IntPtr handle, ref bool projector );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsScreen( IntPtr handle, ref bool screen );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsCRT( IntPtr handle, ref bool crt );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetVersion( IntPtr handle, byte[] version );
		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetVersion2( IntPtr handle, byte[] version2 );
		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetVersion3( IntPtr handle, byte[] version3 );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_DarkCalibrate( IntPtr handle, ref bool darkcalibrate );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsInit( IntPtr handle, ref bool init );
		
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_MaxCalibration( IntPtr handle, ref uint maxcalibration );
		
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_NextCalibration( IntPtr handle, ref uint nextcalibration );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_IsDarkCalibrated( IntPtr handle, ref bool darkcalibrated );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetDarkMessage( IntPtr handle, byte[] darkmessage );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_CRTSync( IntPtr handle, ref bool crtsync );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_IsSync( IntPtr handle, ref bool sync );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_IsCRTSynced( IntPtr handle, ref bool crtsynced );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_IsUserSync( IntPtr handle, ref bool usersync );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetRefreshRate( IntPtr handle, ref double refreshrate );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_SetRefreshRate( IntPtr handle, double refreshrate );

		[DllImport( "CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetCRTMessage( IntPtr handle, byte[] crtmessage );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_Mode( IntPtr handle, int mode );

		/// <summary>
		/// Writes the name of display mode number mode into the buffer; GetModeName supplies a
		/// 4096-byte buffer.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_CalibrationName( IntPtr handle, byte[] calibrationname, int mode );

		/// <summary>
		/// The three double arrays are passed as pointers with no length, so the native side alone
		/// decides how many elements it reads from each.
		/// </summary>
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetMatrix( IntPtr handle, double[] X, double[] Y, double[]Z, int type );

		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_SetSyncType( IntPtr handle, MeterSyncModes synctype );
		[DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_GetSyncType( IntPtr handle, ref MeterSyncModes synctype );

		[DllImport("CalMANv6.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool CM_SDK_Meter_ReadSpectrum( IntPtr handle, UInt32 seconds );

		/// <summary>
		/// ReadXYZ reaches this overload with its int argument cast to UInt32, so a negative time
		/// wraps to a large unsigned value.
		/// </summary>
		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_ReadXYZ( IntPtr handle, UInt32 seconds );

		/// <summary>
		/// seconds and wait receive the two counts from TriggerXYZ, and Y receives its lastY
		/// argument unchanged.
		/// </summary>
		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_TriggerXYZ( IntPtr handle, UInt32 seconds, UInt32 wait, double Y );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetMinY( IntPtr handle, ref double miny );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetMaxY( IntPtr handle, ref double maxy );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetX( IntPtr handle, ref double x );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetY( IntPtr handle, ref double y );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetZ( IntPtr handle, ref double z );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetIR1( IntPtr handle, ref double ir1 );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetIR2( IntPtr handle, ref double ir2 );

		[DllImport( "CalMANv6.dll", CallingConvention = CallingConvention.Cdecl )]
		private static extern bool CM_SDK_Meter_GetRad( IntPtr handle, ref double rad );

        /// <summary>
        /// These three take only the handle; for GetLidState the bool result is the lid state
        /// itself, not a success flag.
        /// </summary>
        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_GetLidState(IntPtr handle);
        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_EnableLidStateChange(IntPtr handle);
        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_DisableLidStateChange(IntPtr handle);




        //
        // New CTS stuff to support C6 Native SDK
        //

        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_SetCalibrationMatrix3x5Data(IntPtr handle, double[] matrix);

        /// <summary>
        /// Takes two input arrays and a result array that the native side fills; Calculate3x5Matrix
        /// always passes a fresh 15-element result array.
        /// </summary>
        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_Calculate3x5MatrixData(IntPtr handle, double[] c6data, double[] amsData, double[] resultData);

        /// <summary>
        /// The flag crosses as an int, 1 or 0, as chosen by SetAMSRawDataFlag.
        /// </summary>
        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_SetMatrixFlag_RawData(IntPtr handle, int bFlag);

        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_GetAGAIN(IntPtr handle, ref int aGAIN);

        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_GetATIME(IntPtr handle, ref int aTIME);

        /// <summary>
        /// The buffer is passed without its size; len is read back and used by GetCASLVersion as
        /// the number of bytes to copy out of its 20-byte buffer.
        /// </summary>
        [DllImport("CalMANv6.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CM_SDK_Meter_GetCASLversion(IntPtr handle, byte[] caslVersion, ref int len);

        #endregion

        #region Variables

		/// <summary>
		/// Command Line handle for this meter
		/// </summary>
		private IntPtr _Meter_Handle = IntPtr.Zero;

		/// <summary>
		/// Save Display Type so we do not need to ask for it down the road.
		/// </summary>
		private int _DisplayType = -1;

        #endregion

        #region Constructors
        /// <summary>
        /// Model Number
        /// </summary>
        public CalMeterNative( Int32 meterID )
		{
			// A false result throws out of the constructor, so the caller never receives an
			// instance whose handle was not created; the error code is read right after the failed
			// call.
			if( CM_SDK_Meter_Create( ref _Meter_Handle, meterID ) == false )
				throw new SDK_Exception( "Error CM_SDK_Meter_Create", (int)CalDLL.GetError() );
		}

        /// <summary>
        /// Model Number, Serial Number
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="serialNumber"></param>
        public CalMeterNative( Int32 meterID, Int32 serialNumber )
		{
            // Selects a specific unit by serial number and, unlike the one-argument constructor,
            // writes the exception to AppLogger before throwing it.
            if (CM_SDK_Meter_CreateWithSerialNumber( ref _Meter_Handle, meterID, serialNumber) == false)
            {
                var newException = new SDK_Exception("Error CM_SDK_Meter_CreateWithSerialNumber", (int)CalDLL.GetError());
                AppLogger.WriteExceptionMessage(newException);
                throw newException;
            }
		}
	
		#endregion

        #region Class Methods

        /// <summary>
        /// Scan USB for connected devices.
        /// </summary>
        /// <returns></returns>
        public static string GetMeterListUSB()
		{
			// Same result as GetMeterListFull(0), and throws SDK_Exception the same way when the
			// native listing fails.
			return GetMeterListFull( 0 );
		}

		/// <summary>
		/// Scan for connected devices. Filter by Serial Number mask, 0 for all.
		/// </summary>
		/// <param name="meterSerialMask"></param>
		/// <returns></returns>
		public static string GetMeterListFull( int meterSerialMask )
		{
			// maximumLength is both the buffer size going in and the result length coming out: it
			// starts at 16384, the ref argument lets the native call replace it, and only that
			// many bytes are decoded, so a reported length of 40 yields exactly 40 characters.
			// Unlike the other string results, this one is not trimmed of NUL or whitespace.
			int maximumLength = 16*1024;
			byte[] bytes = new byte[maximumLength];
			
			// Static, so there is no handle; a failure still reports through CalDLL.GetError and
			// SDK_Exception.
			if( CM_SDK_Meter_List( bytes, ref maximumLength, meterSerialMask ) == false )
			{
				throw new SDK_Exception( "Error Creating Meter", (int)CalDLL.GetError() );
			}
			
			// bytes will now contain maximumLength chars of the result.
			return Encoding.ASCII.GetString( bytes, 0, maximumLength );
		}

        #endregion

        #region Properties (native)

        /// <summary>
        /// Number of Samples in Black Calibration. Example, every sample, every other sample...
        /// </summary>
        public int BlackInitInteval
		{
			// Reports the native MaxCalibration count. The uint-to-int cast runs unchecked by
			// default, so a count above 2147483647 comes back negative, e.g. 4294967295 becomes
			// -1.
			get
			{
				UInt32 count = 0;
				if( CM_SDK_Meter_MaxCalibration( _Meter_Handle, ref count ) == false )
					throw new SDK_Exception( "BlackInitInteval", (int)CalDLL.GetError() );
				
				return (int)(count);
			}
		}


		public int ButtonAction
		{
			get
			{
				return this.buttonVal;
			}
			set
			{
				// The cache changes before the native call, so if that call fails the exception is
				// thrown after the cache has already taken the rejected value, and the getter
				// keeps returning it.
				this.buttonVal = value;
				if( CM_SDK_Meter_SetButton( _Meter_Handle, (uint)value ) == false )
					throw new SDK_Exception( "ButtonAction", (int)CalDLL.GetError() );
			}
		}
		/// <summary>
		/// Backed by the native IsSync query, while IsSynced further down asks IsCRTSynced; the two
		/// are separate native questions.
		/// </summary>
		public bool CanSync
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsSync( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( "CanSync", (int)CalDLL.GetError() );
				return result;
			}
		}
		/// <summary>
		/// DeviceSerialNumber and SerialNumber call different native functions,
		/// GetDeviceSerialNumber and GetSerialNumber, so they can return different strings.
		/// </summary>
		public string DeviceSerialNumber
		{
			get
			{
				byte[] name = new byte[1024];
				if( CM_SDK_Meter_GetDeviceSerialNumber( _Meter_Handle, name ) == false )
					throw new SDK_Exception( "DeviceSerialNumber", (int)CalDLL.GetError() );
				// The whole 1024-byte buffer is decoded, then NULs are trimmed from both ends and
				// then whitespace: "AB" followed by zeros gives "AB", while "AB\0CD" followed by
				// zeros keeps its inner NUL and gives "AB\0CD". Bytes above 127 decode to '?'. The
				// same decoding recurs in InitMessage, Name, SerialNumber, SyncMessage, the
				// Version properties and GetModeName.
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}
		public bool HasButton
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_HasButton( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( "HasButton", (int)CalDLL.GetError() );
				return result;
			}
                
		}
		/// <summary>
		/// HasPointer asks GetIsPointer, while IsPointerOn uses the separate GetPointer and
		/// SetPointer pair; HasStatusLights and UseStatusLight split the indicator calls the same
		/// way.
		/// </summary>
		public bool HasPointer
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_GetIsPointer( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( "HasPointer", (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool HasStatusLights
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_GetIsIndicator( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( "HasStatusLights", (int)CalDLL.GetError() );
				return result;
			}
		}

		public string InitMessage
		{
			get
			{
				byte[] name = new byte[1024];
				if( CM_SDK_Meter_GetDarkMessage( _Meter_Handle, name ) == false )
					throw new SDK_Exception( "InitMessage", (int)CalDLL.GetError() );
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}

		/// <summary>
		/// From here on most getters throw SDK_Exception built from the error code alone, without
		/// the property name used as the message above.
		/// </summary>
		public bool IsButtonPressed
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsButtonPressed( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsCalibrated
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsDarkCalibrated( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsConnected
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsConnected( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
                
			}
		}

		public bool IsCRT
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsCRT( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsLicensed
		{
			get
			{
                return true;    // always return true as the param is expected to be determined by the application only
			}
		}

		/// <summary>
		/// The setter sends the value and does not read it back, so the next get makes its own
		/// native query.
		/// </summary>
		public bool IsPointerOn
		{
            
			get
			{
				bool result = false;
				if( CM_SDK_Meter_GetPointer( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
			set 
			{
				if( CM_SDK_Meter_SetPointer( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}
		public bool IsProjector
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsProjector( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsScreen
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsScreen( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsSpectrometer
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsSpectrometer( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsSynced
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsCRTSynced( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsTristimulus
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsTristimulus( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		public bool IsUserSync
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsUserSync( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		/// <summary>
		/// Reads the code from the static CalDLL.GetError rather than through this object's handle,
		/// so it returns whatever CalDLL reports at the moment of the read.
		/// </summary>
		public int LastError
		{
			get
			{
				return (int)CalDLL.GetError();
			}
		}

		/// <summary>
		/// LowLightExposureMode maps to the native low exposure pair, LowLightTriggerLevel to the
		/// low trigger pair and StandardExposure to the high exposure pair; setters send the value
		/// unchanged and getters return the native value without caching.
		/// </summary>
		public double LowLightExposureMode
		{
			get
			{
				double exposureTime = 0;
				if( CM_SDK_Meter_GetLowExposure( _Meter_Handle, ref exposureTime ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return exposureTime;
			}
			set 
			{
				if( CM_SDK_Meter_SetLowExposure( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}

		
		/// <summary>
		/// Enabling or disabling is a single native set; nothing here checks it against the
		/// exposure or trigger values.
		/// </summary>
		public bool LowLightHandlerEnabled
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_GetLowLightHandler( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
			set 
			{
				if( CM_SDK_Meter_SetLowLightHandler( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}

		public double LowLightTriggerLevel
		{
			get
			{
				double triggerLevel = 0;
				if( CM_SDK_Meter_GetLowTrigger( _Meter_Handle, ref triggerLevel ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return triggerLevel;
			}
			set 
			{
				if( CM_SDK_Meter_SetLowTrigger( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}

		/// <summary>
		/// Uses the int overloads; the returned int is cast straight to MeterSyncModes without
		/// checking that it names a defined member, so any number still yields an enum value.
		/// </summary>
		public CalAppPlatform.MeterSyncModes MeterSyncMode
		{
			get
			{
				int syncMode = 0;
				if( CM_SDK_Meter_GetSyncType( _Meter_Handle, ref syncMode ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				
				return (CalAppPlatform.MeterSyncModes)syncMode;
			}
			set
			{
				if( CM_SDK_Meter_SetSyncType( _Meter_Handle, (int)value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}


		public string Name
		{
			get
			{
				byte[] name = new byte[1024];
				if( CM_SDK_Meter_GetName( _Meter_Handle, name ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}

		public double RefreshRate
		{
			get
			{
				double refreshRate = 0;
				if( CM_SDK_Meter_GetRefreshRate( _Meter_Handle, ref refreshRate ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return refreshRate;
			}
			set
			{
				if( CM_SDK_Meter_SetRefreshRate( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}

		/// <summary>
		/// Same unchecked uint-to-int cast as BlackInitInteval, applied to the native
		/// NextCalibration count.
		/// </summary>
		public int RemainingBlackInit
		{
			get
			{
				UInt32 count = 0;
				if( CM_SDK_Meter_NextCalibration( _Meter_Handle, ref count ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return (int)(count);
			}
		}

		/// <summary>
		/// Backed by the native IsInit query, whereas IsCalibrated asks IsDarkCalibrated, so
		/// neither is derived from the other.
		/// </summary>
		public bool RequiresInit
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_IsInit( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
		}

		/// <summary>
		/// Also read by IsLidStateSupported, so a failure here surfaces as SDK_Exception from the
		/// lid methods that check support.
		/// </summary>
		public string SerialNumber
		{
			get
			{
				byte[] name = new byte[1024];
				if( CM_SDK_Meter_GetSerialNumber( _Meter_Handle, name ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				string serialNumber = Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();

				return serialNumber;
			}
		}

        /// <summary>
        /// Support is decided by comparing the decoded serial number with one fixed string, so each
        /// call makes a fresh native serial query; TryGetLidState, EnableLidState(bool) and
        /// IsLidSupported all pay that cost.
        /// </summary>
        private bool IsLidStateSupported()
        {
            return (this.SerialNumber == "34300001");
        }

        /// <summary>
        /// Method to set the result for Lid State
        /// using an output parameter, for legacy support 
        /// </summary>
        /// <param name="lidState"></param>
        /// <returns></returns>
        public bool TryGetLidState(out int lidState)
        {
            // An out parameter must be assigned on every path, so 0 is what callers see when
            // support is missing and the method returns false.
            lidState = 0;

            if (IsLidStateSupported() == false)
            {
                return false;
            }

            // The native result is the state itself: true maps to 1 and false to 2, so a supported
            // meter never yields 0.
            lidState = (CM_SDK_Meter_GetLidState(_Meter_Handle) == true) ? 1 : 2;

            return true;
        }

        /// <summary>
        /// Method to enable or disable event triggers for lid state changes
        /// </summary>
        /// <param name="enable"></param>
        public void EnableLidState(bool enable)
        {
            // Unsupported meters return silently and the native enable and disable results are
            // discarded, so callers get no signal either way; the parameterless overloads return
            // the native result instead.
            if (IsLidStateSupported() == false)
            {
                return;
            }

            if (enable == true)
            {
                CM_SDK_Meter_EnableLidStateChange(_Meter_Handle);
            }
            else
            {
                CM_SDK_Meter_DisableLidStateChange(_Meter_Handle);
            }
        }

        /// <summary>
        /// Method to get the Lid State
        /// </summary>
        /// <returns></returns>
        public bool GetLidState()
        {
            // This method and the parameterless EnableLidState and DisableLidState skip
            // IsLidStateSupported, call the native function for any meter, and return its bool
            // directly.
            return CM_SDK_Meter_GetLidState(_Meter_Handle);
        }

        /// <summary>
        /// Method to Enable Lid State event triggers
        /// </summary>
        /// <returns></returns>
        public bool EnableLidState()
        {
            return CM_SDK_Meter_EnableLidStateChange(_Meter_Handle);
        }

        /// <summary>
        /// Method to Disable Lid State event triggers
        /// </summary>
        /// <returns></returns>
        public bool DisableLidState()
        {
            return CM_SDK_Meter_DisableLidStateChange(_Meter_Handle);
        }

        /// <summary>
        /// The three spectrum properties each make their own native call and use the same unchecked
        /// uint-to-int cast as the calibration counts.
        /// </summary>
        public int SpectrumBase
		{
			get
			{
				UInt32 spectrumBase = 0;
				if( CM_SDK_Meter_GetSpectrumBase( _Meter_Handle, ref spectrumBase ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return (int)(spectrumBase);
			}
		}

		public int SpectrumIncrement
		{
			get
			{
				UInt32 spectrumIncrement = 0;
				if( CM_SDK_Meter_GetSpectrumIncrement( _Meter_Handle, ref spectrumIncrement ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return (int)(spectrumIncrement);
			}
		}

		public int SpectrumSamples
		{
			get
			{
				UInt32 spectrumSize = 0;
				if( CM_SDK_Meter_GetSpectrumSize( _Meter_Handle, ref spectrumSize ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return (int)(spectrumSize);
			}
		}

		public double StandardExposure
		{
			get
			{
				double exposure = 0;
				if( CM_SDK_Meter_GetHighExposure( _Meter_Handle, ref exposure ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return exposure;
			}
			set
			{
				if( CM_SDK_Meter_SetHighExposure( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}

		/// <summary>
		/// Uses a 4096-byte buffer and the native CRT message call, and names itself in the
		/// exception message, as InitMessage does.
		/// </summary>
		public string SyncMessage
		{
			get
			{
				byte[] name = new byte[4096];
				if( CM_SDK_Meter_GetCRTMessage( _Meter_Handle, name ) == false )
					throw new SDK_Exception( "SyncMessage", (int)CalDLL.GetError() );
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}

		public MeterInternalLumaUnits Unit
		{
			get
			{
				// Starts at 0, which need not be a named member, only so the ref argument has a
				// defined value.
				MeterInternalLumaUnits eUnits = 0;
				if( CM_SDK_Meter_GetUnit( _Meter_Handle, ref eUnits ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return eUnits;
			}
			set 
			{
				if( CM_SDK_Meter_SetUnit( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}
		public bool UseStatusLight
		{
			get
			{
				bool result = false;
				if( CM_SDK_Meter_GetIndicator( _Meter_Handle, ref result ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return result;
			}
			set
			{
				if( CM_SDK_Meter_SetIndicator( _Meter_Handle, value ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
			}
		}

		public string Version
		{
			get
			{
				byte[] name = new byte[4096];
				if( CM_SDK_Meter_GetVersion( _Meter_Handle, name ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}

		public string Version2
		{
			get
			{
				byte[] name = new byte[4096];
				if( CM_SDK_Meter_GetVersion2( _Meter_Handle, name ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}

		public string Version3
		{
			get
			{
				byte[] name = new byte[4096];
				if( CM_SDK_Meter_GetVersion3( _Meter_Handle, name ) == false )
					throw new SDK_Exception( (int)CalDLL.GetError() );
				return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
			}
		}

		/// <summary>
		/// The measurement getters from here through Rad do not throw: a native failure returns 0,
		/// so a reading of exactly 0 can also mean the call failed, and LastError is the way to
		/// tell.
		/// </summary>
		public double X
		{
			get
			{
				double value = 0;
				// Resetting to 0 on failure discards anything the native call may have written
				// into value before reporting failure.
				if( CM_SDK_Meter_GetX( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}

		public double Y
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetY( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}
		

		public double YMax
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetMaxY( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}

		public double YMin
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetMinY( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}
		
		public double Z
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetZ( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}
		
		/// <summary>
		/// IR and the GetIR method both call the native GetIR1 export; IR2 reads GetIR2.
		/// </summary>
		public double IR
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetIR1( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}
		
		public double IR2
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetIR2( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
		}
		
		public double Rad
		{
			get
			{
				double value = 0;
				if( CM_SDK_Meter_GetRad( _Meter_Handle, ref value ) == false )
					value = 0;
				return value;
			}
        }

        /// <summary>
        /// Function to notify if the Lid state can be supported 
        /// </summary>
        /// <returns></returns>
        public bool IsLidSupported
        {
            get
            {
                // Runs the same serial-number comparison, so reading this property makes a native
                // call and can throw.
                return IsLidStateSupported();
            }
        }
        #endregion

        #region NEW 6.0 Methods

        /// <summary>
        /// Set the 3x5 matrix of all C6 matricies and return the 45-byte data string to App
        /// </summary>
        /// <param name="Matrix"> 9 byte double array  </param>
        /// <returns></returns>
        public bool SetCalibrationMatrix3x5Data(double[] Matrix)
        {
            // The array goes straight through with no length check; the native side alone decides
            // how many doubles it reads, and its bool result is returned unchanged.
            return CM_SDK_Meter_SetCalibrationMatrix3x5Data(_Meter_Handle, Matrix);
        }


        /// <summary>
        /// Calculate a 3x5 matrix pased on the supplied c6 raw data, hardcoded TIS data, and the AMS raw data.
        /// </summary>
        /// <param name="c6data"> 9 Double c6 raw data</param>
        /// <param name="amsData"> 5 Double AMS raw data</param>
        /// <param name="resultData"> return 15 Double data</param>
        /// <returns> Return true/false</returns>
        public bool Calculate3x5Matrix(double[] c6data, double[] amsData, ref double[] resultData)
        {
            // The native call writes into this local 15-element array rather than into resultData,
            // which is then filled by copying.
            double[] matrixResult = new double[15];
            

            bool success = CM_SDK_Meter_Calculate3x5MatrixData(_Meter_Handle, c6data, amsData, matrixResult);
            // The copy runs whether or not the native call succeeded, so on failure resultData
            // gets whatever the local array holds, zeros if nothing was written. resultData must
            // be non-null with at least 15 elements or Array.Copy throws; the reference is never
            // replaced, so ref does not change the caller's variable.
            System.Array.Copy(matrixResult, resultData, 15);
            return success;
        }

        /// <summary>
        /// Set Matrix Flag, true = on, false = off.
        /// </summary>
        /// <param name="bFlag">boolean Flag</param>
        /// <returns>Returns true if was the value set properly.</returns>
        public bool SetAMSRawDataFlag(bool bFlag)
        {
            // Maps true to 1 and false to 0 for the native int flag.
            if (bFlag == true)
                return CM_SDK_Meter_SetMatrixFlag_RawData(_Meter_Handle, 1);
            else
                return CM_SDK_Meter_SetMatrixFlag_RawData(_Meter_Handle, 0);
        }

        /// <summary>
        /// Get IR value from C6B
        /// </summary>
        /// <returns>Double in unit uW/(m2/#)</returns>
        public Double GetIR()
        {
            // The native success flag is ignored, so a failed read returns the initial 0, as the
            // IR property does.
            double value = 0;
            CM_SDK_Meter_GetIR1(_Meter_Handle, ref value);
            return value;
        }


        /// <summary>
        /// Get the raw uW value from C6B.
        /// </summary>
        /// <returns>Double value of UW.</returns>
        public Double GetRad()
        {
            // As in GetIR, the native result is ignored and 0 comes back when nothing was written.
            double value = 0;
            CM_SDK_Meter_GetRad(_Meter_Handle, ref value);
            return value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Request Black Calibration. now is true if should occur immediate, false is Window should schedule for next opportunity.
        /// Returns true if the calibration will occur immediately.
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public bool DoInit(bool now)
		{
			// now is not passed on; the result is the bool the native call writes, and a failed
			// call forces it to false, so false covers both failure and a negative answer.
			bool result = false;
			if( CM_SDK_Meter_DarkCalibrate( _Meter_Handle, ref result ) == false )
				result = false;
			return result;
		}

		/// <summary>
		/// Deprecated. Request CRT Sync.
		/// </summary>
		/// <param name="now"></param>
		/// <returns></returns>
		public bool DoSync( bool now ) // Deprecated.
		{
			// Same pattern as DoInit with the native CRT sync call: now is ignored and a failed
			// call returns false.
			bool result = false;
			if( CM_SDK_Meter_CRTSync( _Meter_Handle, ref result ) == false )
				result = false;
			return result;
		}

		/// <summary>
		/// Get the Descriptive name of Index display type for the meter, Use GetDisplayNames! CR18453
		/// </summary>
		/// <param name="modeId"></param>
		/// <returns></returns>
		public string GetModeName( int modeId )
		{
			// modeId passes through unchecked; a native failure throws SDK_Exception rather than
			// returning an empty name.
			byte[] name = new byte[4096];
			if( CM_SDK_Meter_CalibrationName( _Meter_Handle, name, modeId ) == false )
				throw new SDK_Exception( (int)CalDLL.GetError() );

            return Encoding.ASCII.GetString( name ).Trim( new char[] {'\x00'} ).Trim();
		}
	
		/// <summary>
		/// Get Intesity of spectrum interval. call ReadSpecttrum first.
		/// </summary>
		/// <param name="spectrumInterval"></param>
		/// <returns></returns>
		public double GetSpectrumIntensity( int spectrumInterval)
		{
			double spectrum = 0;
			// The native result is discarded, so a failed call returns the initial 0. The int
			// index is cast to UInt32, so -1 becomes 4294967295 rather than raising an error here.
			CM_SDK_Meter_GetSpectrum( _Meter_Handle, ref spectrum, (UInt32)spectrumInterval );
			return spectrum;
		}


		/// <summary>
		/// Read Spectrum, using integration
		/// </summary>
		/// <param name="exposureTime"></param>
		public bool ReadSpectrum(int exposureTime)
		{
			// Returns the native success flag instead of throwing; a negative exposureTime is
			// reinterpreted as a large unsigned value by the cast.
			return CM_SDK_Meter_ReadSpectrum( _Meter_Handle, (UInt32)exposureTime );
		}
		
		/// <summary>
		/// Read a single measurement..
		/// </summary>
		/// <param name="exposureTime">integration time in seconds</param>
		public bool ReadXYZ(int exposureTime)
		{
			// Returns false on native failure rather than throwing, unlike SetMatrix below.
			return CM_SDK_Meter_ReadXYZ( _Meter_Handle, (UInt32)exposureTime );
		}
	
		/// <summary>
		/// Set Device Display Type.
		/// </summary>
		/// <param name="XArray"></param>
		/// <param name="YArray"></param>
		/// <param name="ZArray"></param>
		/// <param name="type"></param>
		public void SetMatrix(double[] XArray, double[] YArray, double[] ZArray, int type)
		{
            // Array lengths are not checked here; only the native result decides success, and
            // failure throws SDK_Exception.
            if ( CM_SDK_Meter_SetMatrix( _Meter_Handle, XArray, YArray, ZArray, type) == false )
				throw new SDK_Exception( "Error Setting Matrix", (int)CalDLL.GetError() );
		}

		/// <summary>
		/// Get a_gain value
		/// </summary>
		/// <param name="aGAIN"> value to be read </param>
		/// <returns> true for success </returns>
		public bool GetAGAIN(ref int aGAIN)
		{
			// The native call writes into a local first so that the caller's aGAIN keeps its
			// previous value when the call fails.
			int aGain_local  = 0;
			bool iRC = CM_SDK_Meter_GetAGAIN(_Meter_Handle, ref aGain_local);
           
			// Set value to aGAIN reference if return is true
            if (iRC)
				aGAIN = aGain_local;
			
			 return iRC;
		}
			
			
		/// <summary>
		/// Get a_time value
		/// </summary>
		/// <param name="aTIME"> value to be read </param>
		/// <returns> true for success </returns>
		public bool GetATIME(ref int aTIME)
		{
			// Same local-first pattern as GetAGAIN: aTIME changes only when the native call
			// succeeds.
			int aTime_local = 0;
			bool iRC = CM_SDK_Meter_GetATIME(_Meter_Handle, ref aTime_local);
            
			// Set value to aTIME reference if return is true
            if (iRC)
				aTIME = aTime_local;
			
			return iRC;
		}
			
		/// <summary>
		/// Get CASL version number
		/// </summary>
		/// <param name="caslVersion"> value to be read </param>
		/// <returns> true for success </returns>
		public bool GetCASLVersion(ref char[] caslVersion)
		{
			// The native call gets a fresh 20-byte buffer and reports a length through
			// local_caslLen, which starts at 0 so nothing is copied unless the call sets it.
			byte[] temp_caslVersion = new byte[20];
			int local_caslLen = 0;
			
			bool iRC = CM_SDK_Meter_GetCASLversion(_Meter_Handle, temp_caslVersion, ref local_caslLen);
            
			// Set value to caslVersion reference if return is true
			if (iRC)
			{
				// Each byte becomes the char with the same code, e.g. 0x41 becomes 'A'.
				// caslVersion must already hold at least local_caslLen elements and local_caslLen
				// must not exceed 20, or indexing throws; elements past that length keep what the
				// caller had.
				for (int i = 0; i < local_caslLen; i++)
					caslVersion[i] = (char)temp_caslVersion[i];		
			}
			
			return iRC;
		}    


		/// <summary>
		/// Set the meter to display XYZ, LMS, or RGB
		/// </summary>
		/// <param name="meterMode">(#define DISPLAY_XYZ =0,DISPLAY_LMS=1,DISPLAY_RGB=2)</param>
		public bool SetMeterMode(int meterMode)
		{
			// _DisplayType is updated whatever the native result, so it records the requested mode
			// even when the native call returned false.
			bool brc = CM_SDK_Meter_Mode(_Meter_Handle, meterMode);
			
			// set _DisplayType to keep current
			_DisplayType = meterMode;
			
			return brc;
		}


		/// <summary>
		/// Read a single measurement when the Y values surpases the trigger value.
		/// </summary>
		/// <param name="exposureTime">integration time in seconds</param>
		/// <param name="timeOutSeconds">time out seconds</param>
		/// <param name="lastY">y value used to trigger</param>
		/// <returns></returns>
		public bool TriggerXYZ( int exposureTime, int timeOutSeconds, double lastY )
		{
			// Both counts are cast to UInt32 and lastY is passed unchanged; the native result is
			// returned without throwing.
			return CM_SDK_Meter_TriggerXYZ( _Meter_Handle, (UInt32)exposureTime, (UInt32)timeOutSeconds, lastY );
		}

		#endregion

		#region Dispose Pattern Implementation

		/// <summary>
		/// Public implementation of Dispose pattern callable by consumers.
		/// </summary>
		public void Dispose()
		{
			// Suppressing finalization after Dispose keeps the finalizer from reaching the native
			// destroy a second time.
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		///  Protected implementation of Dispose pattern.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose( bool disposing )
		{
			// The Dispose path and the finalizer path both reach the same native destroy; the flag
			// turns every later call into a no-op.
			if( _disposed )
				return;
	
			// The handle goes by ref so the native destroy can update the field; its result is
			// ignored, and _disposed is set even when destroy returned false.
			CM_SDK_Meter_Destroy( ref _Meter_Handle );
			_disposed = true;
		}

		/// <summary>
		/// Use C# finalizer syntax for finalization code.
		/// This finalizer will run only if the Dispose method does not get called.
		/// It gives your base class the opportunity to finalize.
		/// Do not provide finalizer in types derived from this class.
		/// </summary>
		~CalMeterNative()      
		{
			// Runs only when Dispose was never called, and still releases the native handle
			// through the same method.
			Dispose( false );
		}

        #endregion

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
