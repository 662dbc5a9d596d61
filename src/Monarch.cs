/*
 * Plain record of ID, name and status, plus a counter starting at zero and a timestamp starting at
 * DateTime.MinValue.
 */
using System;

public class Monarch
{
    public int MonarchGUID;
    public string MonarchName;
    public string MonarchStatus;
    public int MonarchIDCount = 0;
    public DateTime MonarchIDTimer = DateTime.MinValue;
}
