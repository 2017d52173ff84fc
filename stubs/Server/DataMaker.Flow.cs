// Part of the stand-in server's data maker (see DataMaker.cs): the battery flow's files.
namespace StandInServer
{
    public static partial class DataMaker
    {
        // The study server's reply to a server battery stage of the study "FlowStudy" (ServerBatteryStageInfo posts the
        // study's results to api/Battery/ServerBatteryStage/STUDY): the next battery to run, one script stage.
        static partial void WriteFlow(string root)
        {
            WriteText(root, "api/Battery/ServerBatteryStage/FlowStudy", """
                {"Type":"Custom","Name":"Served","Description":"","Stages":[{"Type":"Script","StageLabel":"Served","Script":"global int served = 0;\nvoid Run()\n{\n    served = 1;\n}"}]}
                """);
        }
    }
}
