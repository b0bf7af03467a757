/*
 * Records named timestamps relative to a start time, with a static registry that maps ids to
 * loggers. Start creates and registers a logger, replacing any logger under the same id. Get
 * returns the registered one or starts a new one, and Stop only unregisters. ToString lists each
 * log point as seconds since the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelleLia.CubeBrowser.Helpers
{
    public class TimeLogger
    {
        public static TimeLogger Start( string id )
        {
            var tl = new TimeLogger { Id = id };
            Register( id, tl );
            return tl;
        }

        public static void Register( string id, TimeLogger tl )
        {
            _loggers[ id ] = tl;
        }

        public static TimeLogger Get( string id )
        {
            TimeLogger tl;
            if ( !_loggers.TryGetValue( id, out tl ) ) { tl = Start( id ); }
            return tl;
        }

        public static void Log( string id, string name )
        {
            Get( id ).Log( name );
        }

        public static void Stop( string id )
        {
            _loggers.Remove( id );
        }

        public string Id
        {
            get;
            set;
        }

        private Dictionary<string, DateTime> _logPoints = new Dictionary<string, DateTime>();
        private DateTime _startTime = DateTime.Now;
        private static Dictionary<string, TimeLogger> _loggers = new Dictionary<string, TimeLogger>();
        public TimeLogger()
        {
        }

        /// <summary>
        /// Resets the start but keeps earlier log points, which then show against the new start.
        /// </summary>
        public void Start()
        {
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Logging the same name again overwrites its earlier time.
        /// </summary>
        public void Log( string name )
        {
            lock ( _logPoints )
            {
                _logPoints[ name ] = DateTime.Now;
            }
        }

        public override string ToString()
        {
            var times = new List<string>();
            lock ( _logPoints )
            {
                foreach ( var logPoint in _logPoints )
                {
                    times.Add( string.Format( "{0}:{1}", logPoint.Key, ( logPoint.Value - _startTime ).TotalSeconds ) );
                }
            }

            return Id + "->" + string.Join( ", ", times.ToArray() );
        }

        /// <summary>
        /// Moves the start time, so ToString measures from predate instead of from construction or
        /// Start.
        /// </summary>
        internal void Predate( DateTime predate )
        {
            _startTime = predate;
        }
    }
}
