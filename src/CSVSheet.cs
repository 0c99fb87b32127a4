using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A comma separated sheet from Resources. Row 0 is the header naming the columns, and GetValue
/// takes the row index as stored, so the first data row is 1.
/// </summary>
public class CSVSheet
{
    List<string[]> m_rows = new List<string[]>();
    List<string> m_header;

    public void LoadResource(string name)
    {
        TextAsset ta = Resources.Load<TextAsset>(name);
        foreach (string line in ta.text.Split('\n'))
        {
            string row = line.TrimEnd('\r');
            if (row.Length > 0)
            {
                m_rows.Add(row.Split(','));
            }
        }
        m_header = new List<string>(m_rows[0]);
    }

    public int NumberRow
    {
        get { return m_rows.Count; }
    }

    public string GetValue(int row, string column)
    {
        return m_rows[row][m_header.IndexOf(column)];
    }
}
