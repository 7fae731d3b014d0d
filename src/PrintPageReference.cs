/*
 * Collects the book spreads that contain a list of page numbers. Each spread is added once, in the
 * order its first matching page is met. Any page that no spread contains gets a placeholder spread
 * holding only that number, and a warning is logged.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PrintPageReference
{
    public readonly List<PageSpreadVO> Spreads;
    public readonly BookSpreadVO Book;

    public PrintPageReference(List<int> pageNumbers, string sourceType, BookSpreadVO Book)
    {
        this.Book = Book;
        this.Spreads = new List<PageSpreadVO>();

        foreach(int pageNumber in pageNumbers)
        {
            foreach (PageSpreadVO spread in Book.Spreads)
            {
                // The Contains check means two requested pages on one spread, such as 4 and 5, add
                // that spread once.
                if(!this.Spreads.Contains(spread) && spread.PageNumbers.Contains(pageNumber))
                {
                    this.Spreads.Add(spread);
                }
            }
        }

        foreach (int number in pageNumbers)
        {
            // Placeholders count in later checks, so a missing number listed twice gets one
            // placeholder.
            if (this.Spreads.FirstOrDefault(x => x.PageNumbers.Contains(number)) == null)
            {
                Debug.LogWarning("<color=red>Could not find page " + number + " for book " + Book.BookName + "</color>");
                this.Spreads.Add(new PageSpreadVO("", "", null, "", new List<int>() { number }));
            }
        }
    }
}
