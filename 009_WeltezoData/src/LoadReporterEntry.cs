/*
 * Holds one problem found while loading: a node name plus, depending on the constructor, an entity
 * key with either an exception or a property id. Fields are only set by the constructors, so an
 * entry never changes afterwards, and anything a constructor doesn't take stays null.
 */
using System;

namespace Weltezo.Data
{
    public class LoadReporterEntry
    {
        private string nodeName;
        private object entityKey;
        private string propertyId;
        private Exception loadException;

        public LoadReporterEntry(string nodeName, Exception exception)
        {
            this.nodeName = nodeName;
            this.loadException = exception;
        }

        public LoadReporterEntry(string nodeName)
        {
            this.nodeName = nodeName;
        }

        public LoadReporterEntry(string nodeName, object entityKey, Exception exception)
        {
            this.nodeName = nodeName;
            this.entityKey = entityKey;
            this.loadException = exception;
        }

        public LoadReporterEntry(string nodeName, object entityKey, string propertyId)
        {
            this.nodeName = nodeName;
            this.entityKey = entityKey;
            this.propertyId = propertyId;
        }
        
        public string NodeName => nodeName;

        public object EntityKey => entityKey;

        public string PropertyId => propertyId;

        public Exception LoadException => loadException;

        /// <summary>
        /// True only for entries built with one of the two exception-taking constructors and given
        /// a non-null exception.
        /// </summary>
        public bool HasException
        {
            get { return LoadException != null; }
        }
    }
}
