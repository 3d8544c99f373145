/*
 * Holds a portrait sprite, message text, an integer debt and a debt-visibility flag that starts
 * true.
 */
using UnityEngine;

namespace GallaTix.FuryCash.Gameplay
{
    public class LoanSharkAlertData
    {
        public Sprite Portrait;
        public string Message;
        public int Debt;
        public bool ShowDebt = true;
    }
}
