/*
 * Decodes a binary message held in the response bytes rather than in text parameters. A 12-byte
 * header gives the message type, channel, SIM-changed flag, two unit codes, a scaled meter number
 * and an end time counted in seconds from the start of 2000. The message type then chooses how the
 * data values after the header are decoded and how far before the end time the start time lies.
 * ParseResponse does not touch Interval, MessageTimeStamp or RequestResponse, which keep their
 * defaults unless set from outside.
 */
using System;
using System.Resources;

using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.Events;
using Valmebex.Logger.XiLog.Wmr.DB;
using Valmebex.Utilities;
using DalleRex.CommonData;
using DalleRex.Utilities;

namespace Valmebex.Logger.XiLog.Wmr
{
    public class _10BitWMRMessageResponseEventArgs :
        TextLoggerResponseEventArgs,
        ILoggerResponseEventArgs
    {
        /// <summary>
        /// Default for a fresh instance and the value Clear goes back to.
        /// </summary>
        private MessageFormat.MessageFormatEnum m_enMessageType = MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_15MIN;

        public Valmebex.Logger.XiLog.Wmr.DB.MessageFormat.MessageFormatEnum enMessageType
        {
            get { return m_enMessageType; }
            set { m_enMessageType = value; }
        }

        private DateTime m_dtStartDateTime = DateTime.MinValue;

        public DateTime StartDateTime
        {
            get { return m_dtStartDateTime; }
            set { m_dtStartDateTime = value; }
        }

        private DateTime m_dtEndDateTime = DateTime.MinValue;

        public DateTime EndDateTime
        {
            get { return m_dtEndDateTime; }
            set { m_dtEndDateTime = value; }
        }

        private int m_intChannel;

        public int Channel
        {
            get { return m_intChannel; }
            set { m_intChannel = value; }
        }

        private bool m_blnSIMCardChanged;

        public bool SIMCardChanged
        {
            get { return m_blnSIMCardChanged; }
            set { m_blnSIMCardChanged = value; }
        }

        private TimeSpan m_tsInterval = TimeSpan.FromMinutes( 15 );

        public TimeSpan Interval
        {
            get { return m_tsInterval; }
            set { m_tsInterval = value; }
        }

        /// <summary>
        /// Null until a parse decodes values. Clear sets it back to null, and a message type not
        /// matched by the switch in ParseResponse leaves it as it was.
        /// </summary>
        private double[] m_dblDataValues;

        public double[] DataValues
        {
            get { return m_dblDataValues; }
            set { m_dblDataValues = value; }
        }

        private float m_fltMeterNumber;

        public float MeterNumber
        {
            get { return m_fltMeterNumber; }
            set { m_fltMeterNumber = value; }
        }

        private DataUnitsEnum m_Units = DataUnitsEnum.Units_Not_Initialized;

        public DataUnitsEnum Units
        {
            get { return m_Units; }
            set { m_Units = value; }
        }

        private DataUnitsEnum m_FlowTotalUnits = DataUnitsEnum.Units_Not_Initialized;

        public DataUnitsEnum FlowTotalUnits
        {
            get { return m_FlowTotalUnits; }
            set { m_FlowTotalUnits = value; }
        }

        private TimeSpan m_tsMessageTimeStamp = TimeSpan.FromSeconds( 0 );

        public TimeSpan MessageTimeStamp
        {
            get { return m_tsMessageTimeStamp; }
            set { m_tsMessageTimeStamp = value; }
        }

        private bool m_blnRequestResponse;

        public bool RequestResponse
        {
            get { return m_blnRequestResponse; }
            set { m_blnRequestResponse = value; }
        }

        public _10BitWMRMessageResponseEventArgs( TextLoggerResponseEventArgs objLoggerResponseEventArgs ) :
            base( objLoggerResponseEventArgs )
        {
        }

        bool ILoggerResponseEventArgs.ParseResponse( LoggerResponseEventArgs objLoggerResponseEventArgs,
            Logger objLogger )
        {
            bool blnResult = true;

            // An empty response skips all parsing, still returns true and leaves every property
            // unchanged. A non-empty response shorter than 12 bytes throws from CheckMessageLength
            // before any field is read.
            if ( objLoggerResponseEventArgs.Response.Length >= 1 )
            {
                CheckMessageLength( objLoggerResponseEventArgs.Response, 12 );
                enMessageType = ( MessageFormat.MessageFormatEnum )objLoggerResponseEventArgs.Response[0];
                // Byte 0 is the message type; byte 1 is read as bit fields: bits 0-5 are the
                // channel, bit 6 the SIM-changed flag and bit 7 read into intById.
                Channel = BitConverterEx.GetBitField( objLoggerResponseEventArgs.Response, 0, 6, false, 1 );
                int intById = BitConverterEx.GetBitField( objLoggerResponseEventArgs.Response, 7, 1, false, 1 );
                SIMCardChanged = Convert.ToBoolean( BitConverterEx.GetBitField( objLoggerResponseEventArgs.Response, 6,
                    1, false, 1 ) );
                // Bytes 2 and 3 are cast straight to DataUnitsEnum with no range check, so an
                // unknown code becomes an unnamed enum value rather than an error.
                Units = ( DataUnitsEnum )objLoggerResponseEventArgs.Response[2];
                FlowTotalUnits = ( DataUnitsEnum )objLoggerResponseEventArgs.Response[3];
                // A signed 29-bit number is read at byte position 8 and a 3-bit decimal shift from
                // byte 11; the meter number is number × 10^-shift. For example, number 123456 with
                // shift 3 gives 123.456, and shift 0 leaves the number as it is.
                int intNumber = BitConverterEx.GetBitField( objLoggerResponseEventArgs.Response, 0, 29, true, 8 );
                uint shiftBy = ( uint )BitConverterEx.GetBitField( objLoggerResponseEventArgs.Response, 4, 3, false,
                    11 );
                MeterNumber = Convert.ToSingle( ( Math.Pow( 10, -Convert.ToDouble( shiftBy ) ) )
                    * intNumber );
                // Bytes 4 to 7 are an unsigned 32-bit count of seconds added to midnight on 1
                // January 2000; for example, 86400 gives midnight on 2 January 2000. BitConverter
                // reads these bytes in the machine's byte order.
                EndDateTime = new DateTime( 2000, 1, 1, 0, 0, 0 );
                uint unSeconds = BitConverter.ToUInt32( 
                    objLoggerResponseEventArgs.Response, 4 );
                EndDateTime = EndDateTime.AddSeconds( unSeconds );
                // Sets how far back StartDateTime lies from EndDateTime. It stays 0 for a type not
                // listed below, and then both times are equal.
                int intPastSeconds = 0;
                switch ( enMessageType )
                {
                    case MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_15MIN:
                    case MessageFormat.MessageFormatEnum.WMRLOGGER_24CHAN_15MIN:
                        // 95 × 15 × 60 = 85500 seconds, so the start lies 23 hours 45 minutes
                        // before the end. The whole response is passed to
                        // XiLogBaseLogger.DecodeData.
                        intPastSeconds = 95 * 15 * 60;
                        DataValues = XiLogBaseLogger.DecodeData( objLoggerResponseEventArgs.Response );
                        break;
                    case MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_DAILY:
                    case MessageFormat.MessageFormatEnum.WMRLOGGER_24CHAN_DAILY:
                        // 24 × 60 × 60 × 32 = 2764800 seconds, which is 32 days before the end.
                        // Before the values are read, the message must hold the 12-byte header
                        // plus 32 four-byte values, 140 bytes in all.
                        intPastSeconds = 24 * 60 * 60 * 32;
                        CheckMessageLength( objLoggerResponseEventArgs.Response, 12 + ( 4 * 32 ) );
                        DataValues = DecodeDailyData( objLoggerResponseEventArgs.Response );
                        break;
                    case MessageFormat.MessageFormatEnum.WMRLOGGER_24CHAN_DAILYDIFF:
                        intPastSeconds = 24 * 60 * 60 * 32;
                        CheckMessageLength( objLoggerResponseEventArgs.Response, 12 + ( 4 * 32 ) );
                        // Uses the same length and time span as the daily types; only the value
                        // encoding differs.
                        DataValues = DecodeMessageType5Data( objLoggerResponseEventArgs.Response );
                        break;
                }

                StartDateTime = EndDateTime.Subtract( new TimeSpan( 0, 0, 0, intPastSeconds ) );
            }

            return blnResult;
        }

        /// <summary>
        /// EndDateTime, Channel, MeterNumber and RequestResponse are not reset here and keep their
        /// last parsed or assigned values.
        /// </summary>
        void ILoggerResponseEventArgs.Clear()
        {
            enMessageType = MessageFormat.MessageFormatEnum.WMRLOGGER_8CHAN_15MIN;
            StartDateTime = DateTime.MinValue;
            DataValues = null;
            Units = DataUnitsEnum.Units_Not_Initialized;
            FlowTotalUnits = DataUnitsEnum.Units_Not_Initialized;
            SIMCardChanged = false;
            MessageTimeStamp = TimeSpan.FromSeconds( 0 );
            Interval = TimeSpan.FromMinutes( 15 );
        }

        private void CheckMessageLength( byte[] arMessageData, int intMinLength )
        {
            // Throws TextLoggerException using this instance's SiteDesc and TextResponse rather
            // than the argument's, with the shared format-error text from the resource manager.
            if ( arMessageData.Length < intMinLength )
            {
                throw new TextLoggerException( SiteDesc,
                    WmrLogger.resourceManager.GetString( "srIncorrectCommandFormat" ),
                    TextResponse );
            }
        }

        /// <summary>
        /// Reads 32 four-byte values from bytes 12 to 139. A slot whose four bytes form the integer
        /// -1 (all bits set) becomes LoggingFunction.NO_VALUE; any other slot is the same four
        /// bytes read as a single-precision float. Value k comes from bytes 12 + 4k to 15 + 4k, so
        /// value 31 is bytes 136 to 139.
        /// </summary>
        private double[] DecodeDailyData( byte[] arMessageData )
        {
            double[] arValues = new double[32];
            int intValueStartPos = 12;
            int intValueNo = 0;
            while ( intValueStartPos < ( 12 + ( 4 * 32 ) ) )
            {
                int intValue = BitConverter.ToInt32( arMessageData, intValueStartPos );
                arValues[intValueNo] = intValue == -1 ? LoggingFunction.NO_VALUE :
                    BitConverter.ToSingle( arMessageData, intValueStartPos );
                intValueStartPos += 4;
                intValueNo++;
            }

            return arValues;
        }

        /// <summary>
        /// Each of the 32 four-byte slots from byte 12 uses the same packing as the meter number: a
        /// signed 29-bit number and a 3-bit shift read at the slot's fourth byte, giving number ×
        /// 10^-shift. No NO_VALUE marker is produced here, so every slot yields a number.
        /// </summary>
        public double[] DecodeMessageType5Data( byte[] arMessageData )
        {
            double[] arValues = new double[32];

            int intValueStartPos = 12;
            int intValueNo = 0;
            while ( intValueStartPos < ( 12 + ( 4 * 32 ) ) )
            {
                int intValue = BitConverterEx.GetBitField( arMessageData, 0, 29, true, intValueStartPos );
                uint unShiftBy = ( uint )BitConverterEx.GetBitField( arMessageData, 4, 3, false,
                    intValueStartPos + 3 );
                arValues[intValueNo] = ( Math.Pow( 10, -Convert.ToDouble( unShiftBy ) ) ) *
                    intValue;

                intValueStartPos += 4;
                intValueNo++;
            }

            return arValues;
        }
    }
}
