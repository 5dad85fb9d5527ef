using System;

namespace edu.zennelor.Zaldetor.Service
{
    /// <summary>
    /// The state a thread keeps in its servicestatus row (state column, by name). Only OK lets a
    /// thread work. An operator may write RestartGracefully or RestartNow into the row; the
    /// thread's next heartbeat turns them into DownGracefully and OK.
    /// </summary>
    public enum CJobsDBState
    {
        OK,
        DownGracefully,
        RestartGracefully,
        RestartNow
    }
}
