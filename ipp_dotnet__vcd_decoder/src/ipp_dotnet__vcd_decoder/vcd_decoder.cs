/*
 * Defines the records a VCD decoder exposes and the decoder's own state. VCDEvent, VCDCounter and
 * VCDObject carry rule events, counters and per-object boxes, flags and point lists. CVCDDecoder
 * builds empty event, object and counter collections and returns them directly through its
 * getters, not as copies, so callers share them with the decoder. Disposing a VCDObject empties
 * its shape and trajectory lists.
 */
using cliext;
using System;
using System.Collections.Generic;

namespace ipp_dotnet__vcd_decoder
{
  public class VCDEvent
  {
    public string m_ruleName;
    public string m_ruleType;
    public uint   m_ruleNumber;
    public uint   m_Object;

    /// <summary>
    /// Text fields start as "Not set" and the rule number as uint.MaxValue, so an unfilled event
    /// does not read as rule number 0.
    /// </summary>
    public VCDEvent()
    {
      string defaultValue = "Not set";
      m_ruleName = defaultValue;
      m_ruleType = defaultValue;
      m_ruleNumber = uint.MaxValue;
      m_Object = 0;
    }
  }

  public class VCDCounter
  {
    public string m_name;
    public string m_type;
    public byte   m_id;
    public uint   m_value;

    public VCDCounter()
    {
      string defaultValue = "Not set";
      m_name = defaultValue;
      m_type = defaultValue;
      // The id defaults to 255, the largest byte value, rather than 0.
      m_id = 255;
      m_value = 0;
    }
  }

  public class VCDObject : IDisposable
  {
    public uint   m_objectId;
    public double m_speed;
    public string m_class;

    public bool   m_isTracked;
    public bool   m_isThermal;
    public bool   m_isInView;
    public bool   m_isAlarming;

    public double m_bbTop;
    public double m_bbLeft;
    public double m_bbBottom;
    public double m_bbRight;

    /// <summary>
    /// The constructor does not set m_updateTime, so it holds DateTime's default value until
    /// something assigns it.
    /// </summary>
    public DateTime m_updateTime;

    /// <summary>
    /// Both point lists are created empty here, so a new object returns empty collections rather
    /// than null.
    /// </summary>
    public VCDObject()
    {
      m_shape       = new List<KeyValuePair<double, double>>();
      m_traj        = new List<KeyValuePair<double, double>>();
      m_speed       = 0;
      m_objectId    = 0;
      m_class       = "";
      m_isTracked   = false;
      m_isThermal   = false;
      m_isInView    = false;
      m_isAlarming  = false;
    }

    /// <summary>
    /// Returns the list itself as an ICollection, so edits made through it change m_shape, and a
    /// later Dispose also clears what the caller holds.
    /// </summary>
    public ICollection<KeyValuePair<double, double>> getShape()
    {
      return m_shape;
    }

    public ICollection<KeyValuePair<double, double>> getTrajectory()
    {
      return m_traj;
    }

    public List<KeyValuePair<double, double>> m_shape;
    public List<KeyValuePair<double, double>> m_traj;

    /// <summary>
    /// When disposing is false, nothing is cleared.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      { ClearPoints(); }
    }

    private void ClearPoints()
    {
      m_shape.Clear();
      m_traj.Clear();
    }

    /// <summary>
    /// Calling Dispose a second time only clears lists that are already empty.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  public partial class CVCDDecoder : IDisposable
  {
    public class CVCDAlarmTypes
    {
      public string m_name;
      /// <summary>
      /// m_uid is typed ValueType, so a struct passed in is boxed; the default constructor leaves
      /// it null.
      /// </summary>
      public ValueType m_uid;
      public CVCDAlarmTypes(string nameIn, ValueType guidIn) { m_name = nameIn; m_uid = guidIn; }
      public CVCDAlarmTypes() { m_name = ""; m_uid = null; }
    }

    /// <summary>
    /// Native pointers start null, and the alarm type table is fetched once from
    /// CVCDAlarmTypeHelper.getAlarmTypes when the decoder is built.
    /// </summary>
    public unsafe CVCDDecoder()
    {
      m_pLayerDecoder = null;
      m_pBSEnc        = null;
      m_pVcdInternalBuffer = null;
      m_domeInfo = EVCD_DomeStatus.e_dome_not_available;
      m_trackerState = EVCD_TrackerState.e_autotracking_undetermined_mode;
      m_trackedObjectId = 0;
      m_width = 320;
      m_height = 240;
      m_counterUpdate = false;
      m_events = new List<VCDEvent>();
      m_objMap = new ObjectMap();
      m_counterMap = new CounterMap();
      m_alarmTypeDictionary = CVCDAlarmTypeHelper.getAlarmTypes();
    }

    public EVCD_DomeStatus getDomeStatus()
    {
      return m_domeInfo;
    }

    public string lastError()
    {
      return m_lastError;
    }

    public EVCD_TrackerState getAutoTrackerMode()
    {
      return m_trackerState;
    }

    public uint trackedObject()
    {
      return m_trackedObjectId;
    }

    /// <summary>
    /// The iterator from find is compared with one placed on the map's head node. A match means the
    /// id is absent, so the method returns null instead of indexing the map.
    /// </summary>
    public VCDObject getObject(uint id)
    {
      MapIterator end = new MapIterator();
      end._Mynode = m_objMap._Myhead;
      if (!m_objMap.find(id).equal_to(ref end))
        return m_objMap[id];
      return null;
    }

    /// <summary>
    /// Returns the flag that resetCounterState sets back to false.
    /// </summary>
    public bool counterUpdates()
    {
      return m_counterUpdate;
    }

    public void resetCounterState()
    {
      m_counterUpdate = false;
    }

    public List<VCDEvent> getEvents()
    {
      return m_events;
    }

    /// <summary>
    /// Returns ObjectMap through the IDictionary interface, so callers work with it as a standard
    /// dictionary.
    /// </summary>
    public IDictionary<uint, VCDObject> getObjects()
    {
      return m_objMap;
    }

    public IDictionary<byte, VCDCounter> getCounters()
    {
      return m_counterMap;
    }

    /// <summary>
    /// Only the disposing path calls cleanupVCD; when disposing is false, no cleanup runs.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        cleanupVCD();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// These are raw pointers to native decoder objects. They can only be used from unsafe code,
    /// and the garbage collector does not track what they point to.
    /// </summary>
    private unsafe C_VCDLayerDecoder_RTP*       m_pLayerDecoder;
    private unsafe CVCD_Config*                 m_pVCDConfig;
    private unsafe C_BitstreamEncoder*          m_pBSEnc;
    private unsafe sbyte*                       m_pVcdInternalBuffer;
    private string                              m_lastError;

    private EVCD_DomeStatus                     m_domeInfo;

    private EVCD_TrackerState                   m_trackerState;
    private uint                                m_trackedObjectId;
    private ushort                              m_width;
    private ushort                              m_height;

    private bool                                m_counterUpdate;

    private List<VCDEvent>                                  m_events;
    private ObjectMap                                       m_objMap;
    private CounterMap                                      m_counterMap;
    private IDictionary<uint, CVCDAlarmTypes>               m_alarmTypeDictionary;
  }
}
