/*
 * Holds a star count and a score, both starting at zero.
 */
using UnityEngine;

public class PlayHistory
{
    public int m_star = 0;
    public int m_score = 0;

    public PlayHistory()
    { }
}
