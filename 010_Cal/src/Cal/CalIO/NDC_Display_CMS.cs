/*
 * Declares a display class that has no members or behaviour.
 */
namespace Cal.CalIO
{
  class NDC_Display_CMS
  {
  }
}
