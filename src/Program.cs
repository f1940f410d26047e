/*
 * Checks whether a particular application is running and, once it is not, edits that application's
 * XML configuration file so that two boolean settings read False. Main asks checkVNA first; a true
 * result means the user chose to quit, and the file is left untouched. Otherwise ChangXmlfile
 * loads the file, rewrites matching settings in memory, saves the whole document back to the same
 * path and waits for a key. Any exception from either step reaches Main, which prints its message
 * and waits for one key press before the program ends.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace HideTaskBar
{
    class HideTask
    {
        static void Main(string[] args)
        {
            try
            {
                checkVNA v = new checkVNA();
                // True only when the user pressed Backspace at the prompt; false when no matching
                // process was found or a retry found it gone.
                if (v.checkVNAstatus())
                {
                    return;
                }

                ChangXmlfile c = new ChangXmlfile();
                c.Change();
               
                  
                  
            }
            catch (Exception e)
            {
               
                    Console.WriteLine(e.Message);
                    // Holds the error message on screen until a key is pressed; any key ends the
                    // program, and Backspace only adds a farewell line.
                    ConsoleKey k1 = Console.ReadKey(false).Key;
                    if (k1.CompareTo(ConsoleKey.Backspace) == 0)
                    {
                        Console.WriteLine("Exiting installation...\n");
                        
                    }
            }
        }
    }

    class checkVNA
    {
        /// <summary>
        /// Returns the quit flag, which starts false. At the first process whose name matches, it
        /// shows a prompt and reads keys until Backspace (quit true) or an Enter whose rescan finds
        /// no match (quit false); other keys are ignored. The done flag is true whenever the key
        /// loop ends, so the outer scan stops after the first match.
        /// </summary>
        public bool checkVNAstatus()
        {
            bool quit = false;

            ConsoleKey k;
            Process[] pro = Process.GetProcesses();    //获取已开启的所有进程
            foreach (Process thisProc in pro)     //遍历所有进程
            {
                // Contains is an ordinal, case-sensitive substring test, so a process named
                // "AC_GUIMain64" also counts as running.
                if (thisProc.ProcessName.Contains("AC_GUIMain"))    //比较进程名
                {
                    Console.WriteLine("Please quit VectorStar before installing!\n");
                    Console.WriteLine("Press \"Enter\" to retry.\n");
                    Console.WriteLine("Press \"Backspace\" to quit installation.\n");
                    Console.WriteLine("\n\n\n\n\n");
                    bool done = false;
                    do
                    {
                        k = Console.ReadKey(false).Key;
                        if (k.CompareTo(ConsoleKey.Backspace) == 0)
                        {
                            Console.WriteLine("Exiting installation...\n");
                            done = true;
                            quit = true;
                            break;
                        }
                        if (k.CompareTo(ConsoleKey.Enter) == 0)
                        {
                            // Rescans all processes; if the software is still running the prompt
                            // is shown again, otherwise the loop ends with quit false so Main goes on
                            // to edit the file.
                            if (checkAgain() == true)
                            {
                                Console.WriteLine("Please quit VectorStar before installing!\n");
                                Console.WriteLine("Press \"Enter\" to retry.\n");
                                Console.WriteLine("Press \"Backspace\" to quit installation.\n");
                                Console.WriteLine("\n\n\n\n\n");
                            }
                            else
                            {
                                quit = false;
                                done = true;
                                break;
                            }
                        }

                    } while (done == false);
                    if (done == true)
                    {
                        break;
                    }
                }
            }
            return quit;
        }

        /// <summary>
        /// Takes a fresh process snapshot, because the array read earlier still lists processes
        /// that may have exited since.
        /// </summary>
        private bool checkAgain()
        {
            bool running = false;
            Process[] pro = Process.GetProcesses();    //获取已开启的所有进程
            foreach (Process thisProc in pro)     //遍历所有进程
            {
                if (thisProc.ProcessName.Contains("AC_GUIMain"))
                {
                    running = true;
                    break;
                }
            }
            return running;
        }
    }

    class ChangXmlfile
    {
        public void Change()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(@"C:\Program Files\Anritsu Company\VectorStar\Bin\AC_GUIMain.exe.config");
            // The // steps match at any depth. If no such section exists, rootNode is null and the
            // next line throws; Main prints the message and nothing is saved.
            XmlNode rootNode = xmlDoc.SelectSingleNode(@"//configuration//applicationSettings//AC_GUIMain.Properties.Settings");
            XmlNodeList nodeList = rootNode.ChildNodes;
            foreach (XmlNode node in nodeList)//遍历所有子节点
            {
                XmlAttributeCollection collectionAttr = node.Attributes;
                // A comment or text in the section has no attributes and holds no setting.
                if (collectionAttr == null)
                {
                    continue;
                }
                foreach (XmlAttribute attr in collectionAttr)
                {
                    String attrValue = attr.Value;
                    // The test is on any attribute's value, so an element with
                    // name="PreventResize" matches. Its InnerText joins all its descendants' text
                    // and must equal "True" exactly; "true" is left unchanged.
                    if (attrValue.Contains("PreventResize"))
                    {
                        if (node.InnerText == "True")
                        {
                            XmlNodeList node1List = node.ChildNodes;
                            foreach (XmlNode node1 in node1List)
                            {
                                // Overwrites each child's content, such as the inner value
                                // element, with "False".
                                node1.InnerText = "False";//设置节点值
                            }
                        }
                    }
                    if (attrValue.Contains("HideTaskBar"))
                    {
                        if (node.InnerText == "True")
                        {
                            XmlNodeList node1List = node.ChildNodes;
                            foreach (XmlNode node1 in node1List)
                            {
                                node1.InnerText = "False";//设置节点值
                            }
                        }
                    }
                }
            }
                
               
      
            // Writes the document back even if no setting changed; a file that cannot be written
            // throws to Main.
            xmlDoc.Save(@"C:\Program Files\Anritsu Company\VectorStar\Bin\AC_GUIMain.exe.config");
            Console.WriteLine("Installation completed.\n");
            Console.WriteLine("Press \"Backspace\" to quit installation.\n");
            Console.WriteLine("\n\n\n\n\n");
            ConsoleKey k1 = Console.ReadKey(false).Key;
            if (k1.CompareTo(ConsoleKey.Backspace) == 0)
            {
                Console.WriteLine("Exiting installation...\n");

            }
        }
    }
}
