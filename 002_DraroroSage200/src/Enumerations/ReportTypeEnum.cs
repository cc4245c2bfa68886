/*
 * Three report kinds with implicit values Labels 0, Layouts 1, Reports 2.
 */
namespace Draroro.Sage200
{
    public enum Sage200ReportTypeEnum
    {
        Labels,
        Layouts,
        Reports
    }
}
