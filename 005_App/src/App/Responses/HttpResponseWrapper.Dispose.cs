using System;

namespace App.Responses
{
    partial class HttpResponseWrapper : IDisposable
    {
        /// <summary>
        /// Releases any unmanaged resources and performs additional memory cleanup.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            // The flag makes a second Dispose call a no-op.
            if (!m_DisposedValue)
            {
                if (disposing)
                {
                    // The response is released only on the Dispose path, not when disposing is
                    // false.
                    response.Dispose();
                }

                m_DisposedValue = true;
            }
        }
        private bool m_DisposedValue = false;

        #region IDisposable Support
        /// <summary>
        /// Releases any unmanaged resources and performs additional memory cleanup.
        /// </summary>        
        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
