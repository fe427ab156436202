Stand-in array file: the screens read only its name.
