/*
 * A TinyMessenger message that carries the tap coordinates a board view should zoom around.
 */
namespace JalvaLix.Core.Messages
{
    public class ZoomBoardViewMessage : TinyMessenger.TinyMessageBase
    {
        public ZoomBoardViewMessage(object sender, float x, float y)
            : base(sender)
        {
            // The coordinates are set once here and only this class can change them afterwards.
            TapX = x;
            TapY = y;
        }

        public float TapX { get; private set; }
        public float TapY { get; private set; }
    }
}
