namespace LanraVel.Common.Model.Enums
{
    /// <summary>
    /// Values after a set number count up by one, so InfRootObject is 101 and InfWorkTask is 201.
    /// </summary>
    public enum FormType
    {
        Unknown,
        Popup = 10,
        NestedForm = 20,
        NestedGridForm = 21,
        // INF campaign=100
        InfCampaign = 100, 
        Campaign = InfCampaign,
        // first of the INF forms
        InfKubaForm = InfCampaign,
        // INF locational data form = 101
        InfRootObject,
        // INF object position data form = 102
        InfChildObject,
        // INF inspection portal=103
        InfInspection,
        Inspektion = InfInspection,
        // INF observation portal = 200
        InfObservation = 200,
        // INF WorkTask portal = 201
        InfWorkTask
    }
}
