namespace QuadaVel.Matrix.Model {

    /// <summary>
    /// Commands and outcome values exchanged within the application.
    /// </summary>
    public enum CmdType { Close, ShowMsg }
    public enum Status { Success, Fail }

    /// <summary>
    /// The command that closes a dialog after a successful reply.
    /// </summary>
    public static class ComdDefine { public const CmdType PasswordMode = CmdType.Close; }
}
