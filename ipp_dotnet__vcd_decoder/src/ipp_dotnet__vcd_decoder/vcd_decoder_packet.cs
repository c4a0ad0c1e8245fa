using System;
using System.Collections.Generic;
using VCDLayer;

namespace ipp_dotnet__vcd_decoder
{
  /// <summary>
  /// In the order of the layer decoder's dome states.
  /// </summary>
  public enum EVCD_DomeStatus
  {
    e_dome_not_available,
    e_dome_off,
    e_dome_on
  }

  /// <summary>
  /// In the order of the layer decoder's tracker modes.
  /// </summary>
  public enum EVCD_TrackerState
  {
    e_autotracking_undetermined_mode,
    e_autotracking_off_mode,
    e_autotracking_auto_mode,
    e_autotracking_click_mode
  }

  internal static class CVCDAlarmTypeHelper
  {
    /// <summary>
    /// Every alarm code that Module1.MapAlarmType names, keyed by code; its cases end at code 42.
    /// Codes it does not name fall to FRAME there and are left out.
    /// </summary>
    public static IDictionary<uint, CVCDDecoder.CVCDAlarmTypes> getAlarmTypes()
    {
      var types = new SortedDictionary<uint, CVCDDecoder.CVCDAlarmTypes>();
      for (uint code = 1; code <= 42; code++)
      {
        ALARM_EVENT_TYPE type = Module1.MapAlarmType(code);
        if (type != ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_FRAME)
          types[code] = new CVCDDecoder.CVCDAlarmTypes(type.ToString(), null);
      }
      return types;
    }
  }

  public partial class CVCDDecoder
  {
    /// <summary>
    /// Applies one packet to the decoder's state. A packet the layer decoder cannot read changes
    /// nothing and leaves the reason in lastError().
    /// </summary>
    public bool decodePacket(byte[] data)
    {
      List<LayerRecord> records;
      try
      {
        records = LayerDecoder.Decode(data);
      }
      catch (FormatException e)
      {
        m_lastError = e.Message;
        return false;
      }

      m_events.Clear();
      foreach (LayerRecord record in records)
      {
        if (record is DomeRecord dome)
        {
          m_domeInfo = (EVCD_DomeStatus)dome.DomeStatus;
          m_trackerState = (EVCD_TrackerState)dome.TrackerMode;
          m_trackedObjectId = dome.TrackedObjectId;
        }
        else if (record is ObjectRecord o)
        {
          VCDObject obj = getObject(o.Id);
          if (obj == null)
          {
            obj = new VCDObject();
            obj.m_objectId = o.Id;
            m_objMap[o.Id] = obj;
          }
          obj.m_class = o.Class;
          obj.m_speed = o.Speed;
          obj.m_isTracked = o.IsTracked;
          obj.m_isThermal = o.IsThermal;
          obj.m_isInView = o.IsInView;
          obj.m_isAlarming = o.IsAlarming;
          obj.m_bbLeft = o.Left;
          obj.m_bbTop = o.Top;
          obj.m_bbRight = o.Right;
          obj.m_bbBottom = o.Bottom;
          obj.m_shape.Clear();
          obj.m_shape.AddRange(o.Shape);
          obj.m_traj.Clear();
          obj.m_traj.AddRange(o.Trajectory);
          obj.m_updateTime = DateTime.Now;
        }
        else if (record is DeleteRecord delete)
        {
          VCDObject obj = getObject(delete.Id);
          if (obj != null)
          {
            m_objMap.Remove(delete.Id);
            obj.Dispose();
          }
        }
        else if (record is EventRecord e)
        {
          var vcdEvent = new VCDEvent { m_ruleName = e.RuleName, m_ruleNumber = e.RuleNumber, m_Object = e.ObjectId };
          if (m_alarmTypeDictionary.TryGetValue(e.AlarmCode, out CVCDAlarmTypes type))
            vcdEvent.m_ruleType = type.m_name;
          m_events.Add(vcdEvent);
        }
        else if (record is CounterRecord c)
        {
          if (!m_counterMap.TryGetValue(c.Id, out VCDCounter counter))
            m_counterMap[c.Id] = counter = new VCDCounter();
          counter.m_id = c.Id;
          counter.m_value = c.Value;
          counter.m_type = c.Type;
          counter.m_name = c.Name;
          m_counterUpdate = true;
        }
      }
      return true;
    }

    /// <summary>
    /// Disposes every decoded object and empties the objects, events and counters.
    /// </summary>
    private void cleanupVCD()
    {
      foreach (VCDObject obj in m_objMap.Values)
        obj.Dispose();
      m_objMap.Clear();
      m_events.Clear();
      m_counterMap.Clear();
    }
  }
}
