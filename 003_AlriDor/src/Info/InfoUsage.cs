namespace AlriDor.Info
{
    /// <summary>
    /// info_blob usage (pouziti) codes named by the code that writes them.
    /// </summary>
    public enum InfoUsage : short
    {
        /// <summary>Text and Html values of a workflow phase's settings (workfl_faze_un); text, no column refers to it.</summary>
        PozadavekWorkflUdalost = 105,
    }
}
