// Stand-in for the outside data libraries DalleRex.CommonData and PrimeWorks.CommonData: units,
// readings types and the logging function that carries readings to the host, holding only the
// members WmrLogger's sources call, plus the readings it was given so that they can be read back.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
    /// <summary>Measurement units; the values are the unit codes a logger sends.</summary>
    public enum DataUnitsEnum
    {
        None = 0,
        LitresPerSecond = 1,
        CubicMetresPerHour = 2,
        MegalitresPerDay = 3,
        GallonsPerMinute = 4,
        Litres = 5,
        CubicMetres = 6,
        Megalitres = 7,
        Gallons = 8,
        Units_Not_Initialized = 255,
    }

    public class DataUnitsType
    {
        private DataUnitsEnum m_enUnits;

        public DataUnitsType(DataUnitsEnum a_enUnits)
        {
            m_enUnits = a_enUnits;
        }

        public static explicit operator DataUnitsEnum(DataUnitsType a_objUnits)
        {
            return a_objUnits.m_enUnits;
        }

        /// <summary>
        /// The unit as text: its symbol when a_blnShort, else its name. None and
        /// Units_Not_Initialized have no symbol. No symbol is found inside the text of another
        /// that comes before it in the enum.
        /// </summary>
        public static string GetDescription(DataUnitsEnum a_enUnits, bool a_blnShort)
        {
            if (!a_blnShort)
            {
                return a_enUnits.ToString().Replace('_', ' ');
            }
            switch (a_enUnits)
            {
                case DataUnitsEnum.LitresPerSecond: return "l/s";
                case DataUnitsEnum.CubicMetresPerHour: return "m3/h";
                case DataUnitsEnum.MegalitresPerDay: return "Ml/d";
                case DataUnitsEnum.GallonsPerMinute: return "gal/min";
                case DataUnitsEnum.Litres: return "litres";
                case DataUnitsEnum.CubicMetres: return "m3";
                case DataUnitsEnum.Megalitres: return "Ml";
                case DataUnitsEnum.Gallons: return "gal";
            }
            return "";
        }
    }

    public enum ReadingsTypeEnum
    {
        AverageFlow,
        MinimumFlow,
        DayTotal,
        DayTotalCharacter,
    }

    public class ReadingsType
    {
        private ReadingsTypeEnum m_enType;

        public ReadingsType(ReadingsTypeEnum a_enType)
        {
            m_enType = a_enType;
        }

        public ReadingsTypeEnum Type
        {
            get { return m_enType; }
        }
    }

    public enum LoggingFunctionEnum
    {
        Log1,
        Virtual,
    }

    public class LoggingFunctionType
    {
        public readonly LoggingFunctionEnum Type;

        public LoggingFunctionType(LoggingFunctionEnum a_enType)
        {
            Type = a_enType;
        }
    }

    /// <summary>A named series of readings of one site, spaced by DataInterval.</summary>
    public class LoggingFunction
    {
        public const double NO_VALUE = double.MinValue;

        private SortedList<DateTime, double> m_lstReadings = new SortedList<DateTime, double>();

        public string Name;
        public string SiteName;
        public ReadingsType ReadingsType;
        public TimeSpan DataInterval;
        public DataUnitsType DataUnits;
        public LoggingFunctionType Type;

        /// <summary>The readings by time stamp.</summary>
        public SortedList<DateTime, double> Readings
        {
            get { return m_lstReadings; }
        }

        /// <summary>Stores the values from a_dtStart on, one DataInterval apart.</summary>
        public void AddLoggedDataBlock(DateTime a_dtStart, double[] a_arValues, DataUnitsEnum a_enUnits)
        {
            for (int i = 0; i < a_arValues.Length; i++)
            {
                m_lstReadings[a_dtStart.AddTicks(DataInterval.Ticks * i)] = a_arValues[i];
            }
        }

        public void AddLoggedDataBlock(DateTime a_dtStart, ArrayList a_arValues, DataUnitsEnum a_enUnits)
        {
            double[] arValues = new double[a_arValues.Count];
            for (int i = 0; i < arValues.Length; i++)
            {
                arValues[i] = Convert.ToDouble(a_arValues[i]);
            }
            AddLoggedDataBlock(a_dtStart, arValues, a_enUnits);
        }
    }
}

namespace PrimeWorks.CommonData
{
    /// <summary>A logger channel of the host's data model.</summary>
    public class ChannelConfig
    {
        /// <summary>The channel's ID from its index: 0 is "A", 1 is "B", ...</summary>
        public static string IndexToID(int a_intIndex)
        {
            return ((char)('A' + a_intIndex)).ToString();
        }
    }
}
