/*
 * Code in the global namespace resolves Debug to this class rather than UnityEngine.Debug. As a
 * result, logging and assert calls there do nothing, and only LogException forwards to Unity's
 * logger.
 */
using System;
using Object = UnityEngine.Object;

public class Debug
{
  public static void Log(object message)
  {
  }

  public static void LogFormat(string format, params object[] args)
  {
  }

  public static void LogWarning(object message)
  {
  }

  public static void LogWarning(object message, Object context)
  {
  }

  public static void LogError(object message)
  {
  }

  public static void LogException(Exception e)
  {
    UnityEngine.Debug.LogException(e);
  }

  public static void Assert(bool condition)
  {
  }

  public static void Assert(bool condition, object message)
  {
  }

  public static void AssertFormat(bool condition, string format, params object[] args)
  {
  }
}
