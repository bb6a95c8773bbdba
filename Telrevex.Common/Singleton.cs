/*
 * Tracks single-instance status through named system mutexes kept in static fields. AmIFirst
 * creates or opens the mutex with the given name and reports whether this process created it.
 * ReleaseMutex waits on that mutex, releases it and drops the handle. A separate tray mutex
 * follows the same pattern, with its exceptions swallowed.
 */
using System;

namespace Telrevex
{
    public class Singleton
    {
         static System.Threading.Mutex m;

       
        public static bool AmIFirst(string processName)
        {

            bool createdNew;
            // initiallyOwned is false, so the mutex is not taken here; createdNew alone tells
            // whether the name already existed. Holding the handle in the static field keeps the
            // name alive.
            m = new System.Threading.Mutex(false, processName, out createdNew);
            if (createdNew == false)
            {
                return false;
            }
            return true;

        }

        public static void Dispose()
        {
            try
            {
                GC.KeepAlive(m);
            }
            catch (Exception ex)
            { }
        }

        public static void ReleaseMutex()
        {
            if (m != null)
            {
                m.WaitOne();
                m.ReleaseMutex();
                m = null;
            }

        }

        static System.Threading.Mutex m_tray;
        public static void CreateMutexForTray(string processName)
        {
            try
            {
                m_tray = new System.Threading.Mutex(false, processName);
            }
            catch (Exception ex)
            { }
        }

        public static void ReleaseMutexForTray()
        {
            try
            {
                if (m_tray != null)
                {
                    m_tray.WaitOne();
                    m_tray.ReleaseMutex();
                    m_tray = null;
                }
            }
            catch (Exception ex)
            { }
        }

        public static void Main()
        {
            AmIFirst("Tvsu");
        }
    }
}
