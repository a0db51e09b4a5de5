#region Using Directives

using System;
using System.Resources;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using DalleRex.CommonData;

using Valmebex.Logger;
using Valmebex.Logger.Text;

using Valmebex.Logger.XiLog.Wmr.DB;

#endregion

namespace Valmebex.Logger.XiLog.Wmr
{
	/// <summary>
	/// Provides information about the alarm response.
	/// </summary>
	public class AlarmResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		#region Member Variables

		// Response properties
		//
		private WmrAlarmType.WmrAlarmEnum m_enWmrAlarm = WmrAlarmType.WmrAlarmEnum.None;
		private string m_strSiteName = "";
		private string m_strAlarmClearedDesc = "";

		private DateTime m_dtAlarm;
		private DataUnitsEnum m_enDataUnits = DataUnitsEnum.None;

		private float m_fltLimit;
		private float m_fltValue;

		// Response temporary variables
		//
		static private ResourceManager resourceManager = new ResourceManager(
			"WmrLogger.Language", System.Reflection.Assembly.GetExecutingAssembly());

		private string[] objParams;

		#endregion

		#region Constructors

		/// <summary>
		/// The alarm fields start empty or None and are filled only by ParseResponse.
		/// </summary>
		public AlarmResponseEventArgs(TextLoggerResponseEventArgs objLoggerResponseEventArgs)
			:
			base(objLoggerResponseEventArgs)
		{
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the alarm cleared description.
		/// </summary>
		///	<value>
		///	The description of the cleared alarm.
		///	</value>
		public string AlarmClearedDescription
		{
			get { return m_strAlarmClearedDesc; }
		}

		/// <summary>
		/// Gets the name of the site that the alarm was triggered.
		/// </summary>
		/// <value>
		/// Name of the site.
		/// </value>
		public string SiteName
		{
			get { return m_strSiteName; }
		}

		/// <summary>
		/// Gets the time that the alarm was triggered.
		/// </summary>
		/// <value>
		/// Alarm timestamp.
		/// </value>
		public DateTime AlarmDateTime
		{
			get { return m_dtAlarm; }
		}

		/// <summary>
		/// Gets the alarm type that alarm response carries.
		/// </summary>
		public WmrAlarmType.WmrAlarmEnum AlarmType
		{
			get { return m_enWmrAlarm; }
		}

		/// <summary>
		/// Gets the measurment units associated to the value.
		/// </summary>
		/// <value>
		/// Measurement's units.
		/// </value>
		public DataUnitsEnum AlarmUnits
		{
			get { return m_enDataUnits; }
		}

		/// <summary>
		/// Gets alarm limit value, which caused to the alarm occured.
		/// </summary>
		/// <value>
		/// A float, the boundary.
		/// </value>
		public float Limit
		{
			get { return m_fltLimit; }
		}

		/// <summary>
		/// Gets the value of the alarm.
		/// </summary>
		/// <value>
		/// A float.
		/// </value>
		public float Value
		{
			get { return m_fltValue; }
		}

		#endregion

		#region Methods and delegates

		#region ILoggerResponseEventArgs Members

		/// <summary>
		/// Parse Xilog alarm expression according to the alarm type and fill the LoggerResponseEventArgs tables.
		/// </summary>
		/// 
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs,
			Logger objLogger)
		{
			#region Variable definition

			bool bIsAlarmResponse = false;

			TextLoggerResponseEventArgs objResponse = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			// Temporary variables
			string[] objPreParams;
			string strAlarmParameters = "";
			string strTagToken = "";
			int iStartIndex = -1;
			int iTempIndex = -1;
			string strTempVal = "";

			#endregion

			#region Execute command
			// Alarm response format: <alarmdesc>"<SiteName (Optional)>" <comma-delimited alarm params>

			// First it is to clear SiteName out of responses and after that parse response message
			objPreParams = objResponse.TextResponse.Split('"');

			// The response must contain exactly two double quotes, so splitting gives three parts:
			// the alarm description, the quoted site name and the alarm parameters. Any other
			// quote count is reported as a format error.
			if (objPreParams.Length == 3)
			{
				m_strSiteName = objPreParams[objPreParams.Length - 2];

				// Alarm cleared description is parsed separately because the text of all alarm cleared rule definition is common and the only different is alarmtype value.
				if
				(
					(objPreParams[0].ToLower().IndexOf(
						WmrAlarmType.GetDescription(
						WmrAlarmType.WmrAlarmEnum.AlarmCleared).ToLower()) >= 0))
				{
					m_enWmrAlarm = WmrAlarmType.WmrAlarmEnum.AlarmCleared;

					// Loop will continue over alarm responses until it matches parameters. Matching index had been saved.
					//
					foreach (WmrAlarmType.WmrAlarmEnum enWmrAlarm in
						WmrAlarmType.GetAllAlarms())
					{
						strTagToken = WmrAlarmType.GetDescription(enWmrAlarm);
						// Alarm descriptions are tried in the order GetAllAlarms returns them, and
						// the first one found in the parameter part wins. If none is found,
						// iStartIndex stays -1 and the response is rejected below.
						iStartIndex =
									objPreParams[objPreParams.Length - 1].IndexOf(strTagToken);
						if (iStartIndex >= 0) break;
					}
				}
				else
				{

					//Alarm defininition sets rule for alarm state. Text inside alarm condition definition is nearly matching the statement format at below:
					//
					//DataOutOfRange="The logger data value </T1:Parameter/> is out of range!"
					//
					//Format nearly is the same for others so that alarm definition type is matching last token after SiteName.
					//
					//Loop will continue over alarm responses until it matches parameters. Matching index had been saved.
					//
					foreach (WmrAlarmType.WmrAlarmEnum enWmrAlarm in
												WmrAlarmType.GetAllAlarms())
					{
						strTagToken = WmrAlarmType.GetDescription(enWmrAlarm);
						iStartIndex =
									objPreParams[objPreParams.Length - 1].IndexOf(strTagToken);
						if (iStartIndex >= 0) break;
					}

					m_enWmrAlarm = WmrAlarmType.Parse(strTagToken);
				}

				if (iStartIndex >= 0)
				{

					// Keep the alarm token as the cleared description
					if(m_enWmrAlarm == WmrAlarmType.WmrAlarmEnum.AlarmCleared)
					{
						// The length includes one character past the tag, so the cleared
						// description keeps the character that follows the alarm token.
						m_strAlarmClearedDesc =	objPreParams[objPreParams.Length - 1].Substring(
											iStartIndex, strTagToken.Length + 1);
					}

					//
					// Remove the alarm tag from the command
					strAlarmParameters = objPreParams[objPreParams.Length - 1].Remove(iStartIndex,
												strTagToken.Length);
					strAlarmParameters = strAlarmParameters.Trim();

					// Second, parse alarm exprression
					#region Parse Expression
					//
					// Check for DataUnits
					//
					// Beware : Temperature and Tank Alarm EventArgs instances behaves like the only
					// one parameter having unit, which are temperature and tank height consecutively.
					DataUnitsEnum[] arDataUnits = (DataUnitsEnum[])
						Enum.GetValues(typeof(DataUnitsEnum));

					foreach (DataUnitsEnum enTemp in arDataUnits)
					{
						strTempVal = DataUnitsType.GetDescription(enTemp, true);
						// The empty-description check matters because IndexOf("") returns 0, so an
						// empty unit description would otherwise match every response. Only the
						// first unit found, in enum order, is taken and removed from the text.
						if (strAlarmParameters.ToUpper().IndexOf(
							strTempVal.ToUpper()) > -1 && strTempVal != "")
						{
							m_enDataUnits = enTemp;
							strAlarmParameters = Regex.Replace(strAlarmParameters, Regex.Escape(strTempVal), "", RegexOptions.IgnoreCase);
							break;
						}
					}

					strAlarmParameters = strAlarmParameters.Trim();
					// After the alarm tag and unit are removed, the tokens are expected in this
					// order: index 0 is not read, index 1 is the date, index 2 is the time as
					// hours:minutes, and parameters start at index 3.
					objParams = strAlarmParameters.Split(' ');


					#region Make use of resources for parsing.

					if (objParams.Length > 2)
					{

						// Convert.ToDateTime parses with the current culture, so the date format
						// must match the machine's regional settings.
						m_dtAlarm = Convert.ToDateTime(objParams[1]);

						// Parse Time
						string[] strTime = objParams[2].Split(':');
						// Seconds are always zero. A time without a colon, or with a part that is
						// not a number, throws instead of producing a format error.
						TimeSpan objTime = new TimeSpan(Convert.ToInt32(strTime[0]),
														Convert.ToInt32(strTime[1]), 0);
						m_dtAlarm = m_dtAlarm.Add(objTime);

						// Search for params to parse only if there are params in the response
						if (objParams.Length > 3)
						{
							// Each parameter token is checked for limit, then minimum, then
							// maximum, and the loop stops at the first match. Later tokens are
							// never read.
							for (int i = 3; i < objParams.Length; i++)
							{
								// Parse limit
								iTempIndex = objParams[i].IndexOf(resourceManager.GetString("srLimit="));

								if (iTempIndex >= 0)
								{
									objParams[i] = objParams[i].Remove(iTempIndex, resourceManager.GetString("srLimit=").Length);

									m_fltLimit = (float)TextLogger.EnglishDoubleParse(objParams[i], true);
									// The measured value is the token just before the limit token.
									// For example, with tokens "12.5" and "<limit tag>10", Value
									// is 12.5 and Limit is 10.
									m_fltValue = (float)TextLogger.EnglishDoubleParse(objParams[i - 1], true);
									break;
								}

								//Check for MinimumDataValue alarm occured
								iTempIndex = objParams[i].IndexOf(String.Format("{0}=", resourceManager.GetString("srMin")));

								if (iTempIndex >= 0)
								{
									// Min or Max is appended to the cleared description for any
									// alarm type, not only for cleared alarms.
									m_strAlarmClearedDesc += String.Format(" {0}", resourceManager.GetString("srMin"));

									objParams[i] = objParams[i].Remove(iTempIndex, String.Format("{0}=", resourceManager.GetString("srMin")).Length);

									// For a minimum or maximum match, only Value is set and Limit
									// keeps its previous value.
									m_fltValue = (float)TextLogger.EnglishDoubleParse(objParams[i], true);
									break;
								}

								//Check for MaximumDataValue alarm occured
								iTempIndex = objParams[i].IndexOf(String.Format("{0}=", resourceManager.GetString("srMax")));

								if (iTempIndex >= 0)
								{
									m_strAlarmClearedDesc += String.Format(" {0}", resourceManager.GetString("srMax"));

									objParams[i] = objParams[i].Remove(iTempIndex, String.Format("{0}=", resourceManager.GetString("srMax")).Length);
									m_fltValue = (float)TextLogger.EnglishDoubleParse(objParams[i], true);
									break;
								}
							}
						}

						#endregion


						bIsAlarmResponse = true;
						#endregion
					}
					else
						throw new TextLoggerException(objResponse.SiteDesc,
						WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);

				}
				else
					throw new TextLoggerException(objResponse.SiteDesc,
						WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);


			}
			else
			{
				throw new TextLoggerException(objResponse.SiteDesc,
					WmrLogger.resourceManager.GetString("srIncorrectCommandFormat"), objResponse.TextResponse);
			}
			#endregion

			// This method only ever returns true. Every response it cannot parse ends in an
			// exception instead.
			return bIsAlarmResponse;
		}


		void ILoggerResponseEventArgs.Clear()
		{
		}

		#endregion


		#endregion
	}
}
