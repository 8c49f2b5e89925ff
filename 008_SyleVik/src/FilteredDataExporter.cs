/*
 * Provides double-quoted names for a parameter, its defined flag and its comment, and a mailbox
 * that passes typed messages between threads. PostMessage enqueues a message and then signals an
 * auto-reset event. A consumer waits on the event and then drains the queue with TryDequeue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SyleVik;

public static class HParam
{
    public static Str MakeParamName(Str name)
    {
        return name.ToString().Quote('"');
    }

    public static Str MakeDefined(Str name)
    {
        return (name + "#DEFINED").Quote('"');
    }

    public static Str MakeComment(Str name)
    {
        return (name + "#COMMENT").Quote('"');
    }
}

public class Msg<TMessageCode, TInputData>
{
    public TMessageCode Code;
    public TInputData InputData;
}

public class Mailbox<TMessageCode, TInputData>
{
    private readonly ConcurrentQueue<Msg<TMessageCode, TInputData>> inputQueue =
        new ConcurrentQueue<Msg<TMessageCode, TInputData>>();

    /// <summary>
    /// One Set can stand for several posted messages, because the event releases only a single wait
    /// before resetting. After each wake the consumer should keep calling TryDequeue until it
    /// returns false.
    /// </summary>
    private readonly AutoResetEvent inputEvent = new AutoResetEvent(false);

    public void WaitForIncomingMessage()
    {
        inputEvent.WaitOne();
    }

    public bool WaitForIncomingMessage(TimeSpan timeout)
    {
        return inputEvent.WaitOne(timeout);
    }

    public void PostMessage(TMessageCode code, TInputData inputData, DProcessReply processReply = null)
    {
        inputQueue.Enqueue(new Msg<TMessageCode, TInputData>
            { Code = code, InputData = inputData });
        inputEvent.Set();
    }

    public bool TryDequeue(out Msg<TMessageCode, TInputData> msg)
    {
        return inputQueue.TryDequeue(out msg);
    }
}

public static class Module {
    public static readonly CurrentVars Current = new();

    public class CurrentVars {
    }

}
