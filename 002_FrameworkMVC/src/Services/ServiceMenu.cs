/*
 * Turns a menu tree into JavaScript source for keyboard shortcuts. Each item that has both a
 * shortcut and a link becomes one branch that compares e.keyCode and the ctrl, shift and alt
 * flags, and calls redirect with the link, main menu and id. The text expects to run where a key
 * event named e and a redirect function exist. Children are handled by recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkMVC.Models;

namespace FrameworkMVC.Services
{
    public class ServiceMenu
    {
        
      
	// Converte lista de Menu em alist de atalhos
        public static string MontaAtalhos(List<MenuDto> menu)
        {
            // Parallel arrays: the function key at index i has key code 112 + i, e.g. "F5" is at
            // index 4, which gives 117.
            var functionKeys = new[]{"F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8" , "F9", "F10", "F11","F12"};
            var arrayKeys =  new int [] { 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123 };
            string teclasAtalhos = string.Empty;
            int index;
       

            foreach (var item in menu)
            {
                // An item without a shortcut or without a link adds no branch, but its children
                // are still visited below.
                if (item.Atalho != null)
                {
                    if(!string.IsNullOrEmpty(item.Link))
                    {
                        if (functionKeys.Contains(item.Atalho.Key))
                        {
                            index = Array.IndexOf(functionKeys, item.Atalho.Key);
                            // The first branch opens with "if" and later ones with "else if", so
                            // in one chain only the first matching item redirects.
                            // Convert.ToString gives "True"/"False", and ToLower turns them into
                            // the JavaScript literals.
                            if (teclasAtalhos == "")
                            {
                                teclasAtalhos = "if (e.keyCode == " + arrayKeys[index] + " && e.ctrlKey == " + Convert.ToString(item.Atalho.Ctrl).ToLower() + " && e.shiftKey == " + Convert.ToString(item.Atalho.Shift).ToLower() + " && e.altKey == " + Convert.ToString(item.Atalho.Alt).ToLower() + ") {redirect('" + item.Link + "#key','" + item.MenuPrincipal + "','" + item.Id + "');}";
                            }
                            else
                            {
                                teclasAtalhos = teclasAtalhos + " else if (e.keyCode == " + arrayKeys[index] + " && e.ctrlKey == " + Convert.ToString(item.Atalho.Ctrl).ToLower() + " && e.shiftKey == " + Convert.ToString(item.Atalho.Shift).ToLower() + " && e.altKey == " + Convert.ToString(item.Atalho.Alt).ToLower() + ") {redirect('" + item.Link + "#key','" + item.MenuPrincipal + "','" + item.Id + "');}";
                            }
                        }
                        else
                        {
                            if (teclasAtalhos == "")
                            {
                                // For other keys the code is the first character's char value,
                                // e.g. "S" gives 83; a lowercase letter gives a different number.
                                teclasAtalhos = "if (e.keyCode == " + (int)item.Atalho.Key[0] + " && e.ctrlKey == " + Convert.ToString(item.Atalho.Ctrl).ToLower() + " && e.shiftKey == " + Convert.ToString(item.Atalho.Shift).ToLower() + " && e.altKey == " + Convert.ToString(item.Atalho.Alt).ToLower() + ") {redirect('" + item.Link + "#key','" + item.MenuPrincipal + "','" + item.Id + "');}";
                            }
                            else
                            {
                                teclasAtalhos = teclasAtalhos + " else if (e.keyCode == " + (int)item.Atalho.Key[0] + " && e.ctrlKey == " + Convert.ToString(item.Atalho.Ctrl).ToLower() + " && e.shiftKey == " + Convert.ToString(item.Atalho.Shift).ToLower() + " && e.altKey == " + Convert.ToString(item.Atalho.Alt).ToLower() + ") {redirect('" + item.Link + "#key','" + item.MenuPrincipal + "','" + item.Id + "');}";
                            }
                        }

                    }
                    

                }
                // The recursive call starts from an empty string, so a child list opens its own
                // "if" chain right after the parent's text instead of continuing the else-if
                // chain.
                if (item.Filhos.Count > 0)
                    teclasAtalhos = teclasAtalhos + MontaAtalhos(item.Filhos);
            }
            return teclasAtalhos;
        }
        
    }
}
