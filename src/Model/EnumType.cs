/*
 * Declares two small enums: command kinds and a success or fail status.
 */
namespace QuadaVel.Matrix.Model {

    public enum CmdType { Close, ShowMsg }
    public enum Status { Success, Fail }
}
