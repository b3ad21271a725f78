using System;
using System.Collections.Generic;
using UnityEngine;

// Pages of cards in a cards scroller: turning a page (wrapping round at either end) and filling the cards of the current page
public class AbstractCardPageView : MonoBehaviour
{
    protected int currentPage;
    protected int totalPages;

    protected void ResetCurrentPage()
    {
        currentPage = 0;
    }

    protected void UpdateCardsPage<T>(int dataCount, List<T> cardList, CardsScroller scroller, Func<int, int, bool> buildCard)
    {
        int pageMax = scroller.cardsOnScreenHorizontal * 2;
        totalPages = (int)Mathf.Ceil(dataCount / (float)pageMax);

        if (totalPages <= 1)
        {
            scroller.DisableControllers();
        }
        else
        {
            scroller.EnableControllers();
        }

        if (scroller.currentSideScroll != 0)
        {
            currentPage += scroller.currentSideScroll;
            if (currentPage < 0)
            {
                currentPage = totalPages - 1;
            }
            else if (currentPage >= totalPages)
            {
                currentPage = 0;
            }
        }
        else
        {
            currentPage = 0;
            scroller.resetPositions();
        }

        int dataID = currentPage * pageMax;
        for (int i = 0; i < cardList.Count; i++)
        {
            buildCard(i, dataID + i);
        }
    }
}
