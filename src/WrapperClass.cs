using System;

namespace ralvario
{
    /// Base of the wrappers around Outlook's objects: an Id, and Closed when the object closes

    abstract class WrapperClass
    {
        public event WrapperClosedDelegate Closed;

        public System.Guid Id
        {
            get;
            private set;
        }

        protected WrapperClass()
        {
            Id = System.Guid.NewGuid();
        }

        protected void OnClosed()
        {
            if (Closed != null)
            {
                Closed(Id);
            }
        }
    }
}
