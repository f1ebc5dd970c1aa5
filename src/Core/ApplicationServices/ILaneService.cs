/*
 * Works out a LaneRelationship for a card, for a lane's children or for a lane's parent, within a
 * board and task board.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public interface ILaneService
    {
        LaneRelationship GetRelationship(Board board, TaskBoard taskBoard, Card card);
        LaneRelationship GetChildRelationship(Board board, TaskBoard taskBoard, Lane lane);
        LaneRelationship GetParentRelationship(Board board, Lane lane);
    }
}
