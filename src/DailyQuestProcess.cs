/*
 * Tracks daily quest progress: Init records today's UTC day of year and restarts at quest zero;
 * Next moves on one quest and clears its progress.
 */
using System;
using UnityEngine;

public class DailyQuestProcess {
    public int m_dayOfYear = 0;
    public int m_doingQuestIndex = 0;
    public int m_doingQuestProcess = 0;

    public DailyQuestProcess()
    {
       
    }

    public void Init()
    {
        m_dayOfYear = DateTime.UtcNow.DayOfYear;
        m_doingQuestIndex = 0;
        m_doingQuestProcess = 0;
    }

    public void Next()
    {
        m_doingQuestIndex++;
        m_doingQuestProcess = 0;
    }
}
