/*
 * One match from the match endpoint. The handler copies MatchId, both profile ids,
 * MatchedByProcess and ConfidenceLevel into its table and ignores the other fields.
 */
using System;
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Models
{
    [Serializable]
    public class MatchedProfileModel
    {
        public int MatchedProfileListId { get; set; }
        public System.Guid SubscriptionId { get; set; }
        public Guid MatchId { get; set; }
        public Guid ProfileId1 { get; set; }
        public Guid ProfileId2 { get; set; }
        public int MatchPrioritySequence { get; set; }
        public string MatchedByProcess { get; set; }
        public int ConfidenceLevel { get; set; }
    }
}
