namespace Weltezo.Acw.Titan;
