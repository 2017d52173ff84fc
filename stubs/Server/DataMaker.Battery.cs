// Part of the stand-in server's data maker (see DataMaker.cs): the battery model & UI group's files.
namespace StandInServer
{
    public static partial class DataMaker
    {
        // The study server's reply to a user registration (RALNOFEN.UI.CreateUserMenu posts to api/User/PART): a study
        // with no condition values and a protocol set (as a JSON string) of one session holding a short message and a
        // battery; and that battery, as the standards store serves the study's batteries (AWSServer.GetResources).
        static partial void WriteBattery(string root)
        {
            string protocol = """
                {"Elements":[{"Id":"welcome","Type":"Message","Message":"Welcome to the study.","TimeLimit":5,"AutoProgress":true,"PreventSkip":false},
                {"Id":"daily","Type":"Battery","Battery":"Daily"}],
                "Sessions":[{"Id":"first","Password":"","Elements":["welcome","daily"]}],"Protocols":{"Default":["first"]}}
                """.Replace("\n", "").Replace("\"", "\\\"");
            WriteText(root, "api/User/PART", $$"""
                {"bucket":"StandInOrganization","uploadDirectory":"StandInStudy","loggingName":"","serverCode":"STANDIN","condition":"{}","protocol":"{{protocol}}"}
                """);
            WriteText(root, "PART/STANDIN/Batterys/Daily.json", """
                {"Type":"Custom","Name":"Daily","Description":"","Stages":[{"Type":"Instruction","StageLabel":"Instructions",
                "Header":"Daily task","InstructionsText":"Tap continue when ready.","Stage Precursor":{"Type":"None"}}]}
                """);
        }
    }
}
