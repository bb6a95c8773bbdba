/*
 * Runs a caller-supplied action once when disposed, so a using block can pair setup with cleanup;
 * later Dispose calls do nothing, and a null action is skipped.
 */
using System;

namespace Common.telrevex_util
{
    public class DisposeAction : IDisposable
    {
        public DisposeAction(Action action)
        {
            _action = action;

        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _action != null)
                {
                    _action();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        private bool _disposed;
        private readonly Action _action;
    }
}
