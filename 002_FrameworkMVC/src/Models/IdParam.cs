
/*
 * Carries a single integer identifier, which stays zero until set.
 */
namespace FrameworkMVC.Models
{
    public class IdParam
    {
        private int id;

public int Id
	{
		get { return id; }
		set { id = value; }
	}

    }
}
