/*
 * Holds a message's status, command type and untyped result.
 */
namespace QuadaVel.Matrix.Model
{
    public class MsgModel
    {
        public Status Status;
        public CmdType CmdType;
        public object Result;
    }
}
