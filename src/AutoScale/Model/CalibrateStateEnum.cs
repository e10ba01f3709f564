/*
 * Four calibration states in order, with default underlying values zero to three.
 */
namespace AutoScale.Model
{
    /// <summary>
    /// 料位核定状态
    /// </summary>
    public enum CalibrateStateEnum
    {
        未核定,
        等待核定,
        正在核定,
        已完成
    }
}
