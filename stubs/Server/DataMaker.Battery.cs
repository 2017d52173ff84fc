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

            // The standards store (ModulesUI's standard batteries): its manifest, newer than a fresh install's version 0,
            // lists one battery, which runs the one assessment it also lists.
            WriteText(root, "PART/Standards/manifest.json", """
                {"Version":1,"Batteries":["Screening"],"Assessments":["Digits"]}
                """);
            WriteText(root, "PART/Standards/Batterys/Screening.json", """
                {"Type":"Custom","Name":"Screening","Description":"","Stages":[{"Type":"SharedAssessment","AssessmentName":"Digits"}]}
                """);
            WriteText(root, "PART/Standards/Assessments/Digits.json", """
                {"Type":"Custom","Name":"Digits","Task Configuration":{"Type":"Digit Sequence","DisplayFeedback":true,"Interruptable":false,
                "Intertrial Interval":{"Type":"Fixed","Value":1000},"Algorithm":{"Type":"SimpleStaircase","CorrectToStepUp":2,"WrongToStepDown":1,
                "StepSize":1,"ReversalLimit":10,"TrialLimit":100,"ThresholdReversals":6},"DigitLanguage":0},
                "StimulusCollection":{"Type":"StimulusCollection","Stimuli":[{"Type":"Digit Sequence","ItemTitle":"Digits","ApplyToTargetInterval":true,
                "Digit Count":{"Value":3,"Type":"FixedDigitCount"},"InterDigit Interval Duration":{"Value":500,"Type":"FixedInterDigitInterval"},
                "MinimizeDuplication":true,"Transforms":{"Type":"Transforms","Transforms":[]}}],"Transforms":{"Type":"Transforms","Transforms":[]}},
                "Testing Features":{"Type":"TestingFeatures","DisplayParams":false,"DisplayFeedback":true,"NoTransition":false},
                "Stage Precursor":{"Type":"None"},"Templates":[],"Version":4}
                """);
        }
    }
}
