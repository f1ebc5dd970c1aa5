/*
 * Tracking events that carry a category, a description and Segment fields, plus named string
 * parameters added fluently. Each WithParameter call stores the pair and refreshes SegmentMetaData
 * as JSON of all parameters. Message formats the description with the parameter values.
 * PageTrackingEvent fixes the category to Pages, and TrackingParameters lists parameter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Tracking
{
    public static class TrackingParameters
    {
        public static string Lane = "lane";
        public static string IsTappable = "isTappable";
        public static string Property = "property";
        public static string Offline = "offline";
    }

    public class PageTrackingEvent : NewSuperFamousTrackingEvent 
    {
        public PageTrackingEvent(string description, SegmentCategory segmentCategory, string segmentEvent, string segmentAction, string segmentContext = "")
            : base(TrackingCategory.Pages, description, segmentCategory, segmentEvent, segmentAction, segmentContext)
        {
        }
    }

    public abstract class NewSuperFamousTrackingEvent
    {
        /// <summary>
        /// Keyed by parameter name; Dictionary.Add makes a repeated name throw rather than
        /// overwrite the earlier value.
        /// </summary>
        private readonly Dictionary<string, string> parameters;
        
        protected NewSuperFamousTrackingEvent(TrackingCategory category, string description, SegmentCategory segmentCategory, string segmentEvent, string segmentAction, string segmentContext)
        {
            parameters = new Dictionary<string, string>();
            
            Category = category;
            Description = description;
            SegmentAction = segmentAction;
            SegmentCategory = segmentCategory;
            SegmentContext = segmentContext;
            SegmentEvent = segmentEvent;
        }

        public TrackingCategory Category { get; }
        public string Description { get; }
        
        public string Message
        {
            get
            {
                // Formatting happens only when there is a {0} placeholder and at least one value.
                // For example, Description "Opened {0}" with lane=Inbox gives "Opened Inbox". A
                // placeholder beyond the value count raises FormatException, which is logged, and
                // the raw Description is returned.
                if (string.IsNullOrWhiteSpace(Description) == false && Description.Contains("{0}") && parameters.Values.Any())
                {
                    try
                    {
                        return string.Format(Description, parameters.Values.ToArray());
                    }
                    catch (FormatException e)
                    {
                        var log = LogManager.GetLogger(GetType());
                        log.Error(e);
                    }
                }
                
                return Description;
            }
        }
        
        public string SegmentAction { get; }
        public SegmentCategory SegmentCategory { get; }
        public string SegmentContext { get; }
        public string SegmentEvent { get; }
        public string SegmentMetaData { get; private set; }

        /// <summary>
        /// Returns this event so calls can be chained. SegmentMetaData is re-serialized from the
        /// whole dictionary after every addition.
        /// </summary>
        public NewSuperFamousTrackingEvent WithParameter(string name, string value)
        {
            parameters.Add(name, value);
            SegmentMetaData = parameters.ToJsonOrEmptyString();
            return this;
        }
    }
}
