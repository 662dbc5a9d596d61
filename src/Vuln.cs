/*
 * Plain record holding a target GUID, a start time and a spell name.
 */
using System;

public class Vuln
{
    public int VulnTargetGUID;
    public DateTime VulnStartTimer;
    public string VulnSpellName;
}
