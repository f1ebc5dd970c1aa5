/*
 * Works out which lanes surround a given lane, returned as a parent lane plus an ordered list of
 * children. When a task board is given, the result is just the task board's lanes with no parent.
 * Otherwise BuildRelationship merges the board's lanes, archive and backlog into one id lookup. It
 * then returns the lane's own children, its siblings under its parent, or the board's top-level
 * lanes. GetParentRelationship always uses the board and ignores a lane's own children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using System.Globalization;

namespace JalvaLix.Core.ApplicationServices
{
    public class LaneService : ILaneService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LaneService));

        #region ILaneService Members

        public LaneRelationship GetRelationship(Board board, TaskBoard taskBoard, Card card)
        {
            return taskBoard != null ? GetRelationship(board, taskBoard, card.LaneId) : BuildRelationship(board, card.LaneId);
        }

        public LaneRelationship GetChildRelationship(Board board, TaskBoard taskBoard, Lane lane)
        {
            return taskBoard != null ? GetRelationship(board, taskBoard, lane.Id) : BuildRelationship(board, lane.Id);
        }

        public LaneRelationship GetParentRelationship(Board board, Lane lane)
        {
            return BuildRelationship(board, lane.Id, true);
        }

#endregion

        private LaneRelationship GetRelationship(Board board, TaskBoard taskBoard, long laneId)
        {
            log.Debug("GetRelationship called");
            if (board == null) throw new ApplicationException("Board cannot be null.");
            if (taskBoard == null) throw new ApplicationException("Taskboard cannot be null.");

            log.Debug("GetRelationship returned with Parent [null] Children [{0}].", taskBoard.Lanes.AsCommaSeparatedList(c => c.Id));
            // The children are all of the task board's lanes, whichever lane id is given.
            return new LaneRelationship { Parent = null, Children = taskBoard.Lanes };
        }

        private LaneRelationship BuildRelationship(Board board, long laneId, bool parentRelationship = false)
        {
            log.Debug("GetRelationship called");
            if (board == null) throw new ApplicationException("Board cannot be null.");

            var lanes = board.Lanes.ToList();
            lanes.AddRange(board.Archive);
            lanes.AddRange(board.Backlog);

            // ToDictionary throws if an id appears twice across lanes, archive and backlog. Every
            // id looked up later (parent, child, top-level, backlog and archive ids) must be in
            // this dictionary, or a KeyNotFoundException follows.
            var lanesDictionary = lanes.ToDictionary(l => l.Id, l => l);
            Lane lane = null;
            var children = new List<Lane>();

            var laneContextLookup = new Lane();
            // A lane id of zero or less skips the lookup and leaves a newly constructed Lane as
            // the context; a positive id missing from the board throws.
            if (laneId > 0)
            {
                if (!lanesDictionary.ContainsKey(laneId))
                {
                    throw new ApplicationException(StringUtility.FormatSafely("Lane {0} for Board {1} not found.", laneId, board.Id));
                }
                laneContextLookup = lanesDictionary[laneId];
            }

            // Found card exists as a Child Lane
            if (laneContextLookup.ParentLaneId > 0 || (!parentRelationship && laneContextLookup.ChildLaneIds != null && laneContextLookup.ChildLaneIds.Count > 0))
            {
                // Example: lane 2 has ChildLaneIds [5, 6] and lane 5 has ParentLaneId 2. Lane 2
                // outside parent mode gives Parent 2 with children [5, 6]. Lane 5 has no children,
                // so it also gives Parent 2 with its siblings [5, 6].
                lane = !parentRelationship && laneContextLookup.ChildLaneIds != null && laneContextLookup.ChildLaneIds.Count > 0
                    ? lanesDictionary[laneContextLookup.Id] : lanesDictionary[laneContextLookup.ParentLaneId];
                children.AddRange(lane.ChildLaneIds.Select(childLaneId => lanesDictionary[childLaneId]));
            }
            // Not found as Child Lane so return Top Level Lanes
            else
            {
                // Order is the backlog lane, then the top-level lanes, then the archive lane;
                // BacklogTopLevelLaneId and ArchiveTopLevelLaneId must have values or .Value
                // throws.
                children.Add(lanesDictionary[board.BacklogTopLevelLaneId.Value]);
                children.AddRange(board.TopLevelLaneIds.Select(topLevelLaneId => lanesDictionary[topLevelLaneId]));
                children.Add(lanesDictionary[board.ArchiveTopLevelLaneId.Value]);
            }

            log.Debug("GetRelationship returned with Parent [{0}] Children [{1}].",
                lane == null ? "null" : lane.Id.ToString(CultureInfo.InvariantCulture), children.AsCommaSeparatedList(c => c.Id));
            return new LaneRelationship { Parent = lane, Children = children };
        }
    }
}
