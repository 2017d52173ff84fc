// Part of the stand-in server's data maker (see DataMaker.cs): the battery model & UI group's files.
namespace StandInServer
{
    public static partial class DataMaker
    {
        // The study server's reply to a user registration (RALNOFEN.UI.CreateUserMenu posts to api/User/PART): a study
        // with no condition values and a protocol set (as a JSON string) of one session holding a short message.
        static partial void WriteBattery(string root)
        {
            string protocol = """
                {"Elements":[{"Id":"welcome","Type":"Message","Message":"Welcome to the study.","TimeLimit":5,"AutoProgress":true,"PreventSkip":false}],
                "Sessions":[{"Id":"first","Password":"","Elements":["welcome"]}],"Protocols":{"Default":["first"]}}
                """.Replace("\n", "").Replace("\"", "\\\"");
            WriteText(root, "api/User/PART", $$"""
                {"bucket":"StandInOrganization","uploadDirectory":"StandInStudy","loggingName":"","serverCode":"STANDIN","condition":"{}","protocol":"{{protocol}}"}
                """);
        }
    }
}
